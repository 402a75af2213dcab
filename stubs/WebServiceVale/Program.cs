// Stand-in for the company's web service WebServiceVale: a small HTTP server on 127.0.0.1 that
// answers, as SOAP 1.1, the operations ZalreDex's proxy calls (ConsultaVale, ActualizaVale,
// ConsultaErrorSAT, ConsultaClaveProdServ) and nothing else. Vouchers are one JSON file each in
// the folder that ajustes.json names (the file's name is the voucher); the catalogs are small
// JSON files beside it. Every operation checks the user and the password, which the program
// sends encrypted with StringCipher under the key of ajustes.json. It also answers the SAT's
// ConsultaCFDIService (Consulta) from the PAC stand-in's registry.
//
//   WebServiceVale [ajustes.json]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Xml.Linq;
using ZalreDex;

namespace WebServiceValeStandIn
{
    static class Program
    {
        static JsonNode Ajustes;
        static readonly object Candado = new object();

        static string Ruta(string Nombre)
        {
            string r = (string)Ajustes[Nombre];
            return Path.IsPathRooted(r) ? r : Path.Combine(AppContext.BaseDirectory, r);
        }

        static void Main(string[] args)
        {
            Ajustes = JsonNode.Parse(File.ReadAllText(args.Length > 0 ? args[0] : Path.Combine(AppContext.BaseDirectory, "ajustes.json")));
            Directory.CreateDirectory(Ruta("Vales"));
            foreach (string Semilla in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "vales")))
                if (!File.Exists(Path.Combine(Ruta("Vales"), Path.GetFileName(Semilla))))
                    File.Copy(Semilla, Path.Combine(Ruta("Vales"), Path.GetFileName(Semilla)));
            var Escucha = new HttpListener();
            Escucha.Prefixes.Add("http://127.0.0.1:" + (int)Ajustes["Puerto"] + "/");
            Escucha.Start();
            Console.WriteLine("WebServiceVale stand-in on 127.0.0.1:" + (int)Ajustes["Puerto"]);
            while (true)
            {
                HttpListenerContext c = Escucha.GetContext();
                string Respuesta;
                int Estado = 200;
                try
                {
                    XElement Operacion = XDocument.Load(c.Request.InputStream).Root.Elements().First(e => e.Name.LocalName == "Body").Elements().First();
                    var p = Operacion.Elements().ToDictionary(e => e.Name.LocalName, e => e.Value);
                    string Resultado;
                    if (Operacion.Name.LocalName == "Consulta")
                        Respuesta = Sobre(ConsultaSat(p["expresionImpresa"]));
                    else
                    {
                        lock (Candado) Resultado = Atiende(Operacion.Name.LocalName, p);
                        Respuesta = Sobre("<" + Operacion.Name.LocalName + "Response xmlns=\"http://tempuri.org/\"><" + Operacion.Name.LocalName + "Result>"
                        + SecurityElement.Escape(Resultado) + "</" + Operacion.Name.LocalName + "Result></" + Operacion.Name.LocalName + "Response>");
                    }
                }
                catch (Exception ex)
                {
                    Estado = 500;
                    Respuesta = Sobre("<soap:Fault><faultcode>soap:Server</faultcode><faultstring>" + SecurityElement.Escape(ex.Message) + "</faultstring></soap:Fault>");
                }
                byte[] b = Encoding.UTF8.GetBytes(Respuesta);
                c.Response.StatusCode = Estado;
                c.Response.ContentType = "text/xml; charset=utf-8";
                c.Response.OutputStream.Write(b, 0, b.Length);
                c.Response.Close();
            }
        }

        static string Sobre(string Cuerpo)
        {
            return "<?xml version=\"1.0\" encoding=\"utf-8\"?><soap:Envelope xmlns:soap=\"http://schemas.xmlsoap.org/soap/envelope/\"><soap:Body>" + Cuerpo + "</soap:Body></soap:Envelope>";
        }

        static bool UsuarioValido(Dictionary<string, string> p)
        {
            try
            {
                return p["Username"] == (string)Ajustes["Usuario"] && StringCipher.Decrypt((string)Ajustes["StringKey"], p["Password"]) == (string)Ajustes["Clave"];
            }
            catch (Exception)
            {
                return false;
            }
        }

        static string Atiende(string Operacion, Dictionary<string, string> p)
        {
            bool Valido = UsuarioValido(p);
            string ErrorUsuario = "<ErrorUsuario>" + (Valido ? "false" : "true") + "</ErrorUsuario><ErrorUsuarioMsj>" + (Valido ? "" : "Usuario o contraseña no válidos") + "</ErrorUsuarioMsj>";
            switch (Operacion)
            {
                case "ConsultaVale":
                    {
                        if (!Valido) return "<NewDataSet><ValeDescuento><Estatus></Estatus><Aplicado>false</Aplicado><Monto>0</Monto>" + ErrorUsuario + "</ValeDescuento></NewDataSet>";
                        JsonNode v = LeeVale(p["Vale"]);
                        if (v == null) return "<NewDataSet></NewDataSet>";
                        return "<NewDataSet><ValeDescuento><Vale>" + p["Vale"] + "</Vale>" + Campos(v) + ErrorUsuario + "</ValeDescuento></NewDataSet>";
                    }
                case "ActualizaVale":
                    {
                        if (!Valido) return "<ValeDescuento><Estatus></Estatus><Aplicado>false</Aplicado>" + ErrorUsuario + "</ValeDescuento>";
                        JsonNode v = LeeVale(p["Vale"]);
                        if (v == null) return "<ValeDescuento><Estatus>NO EXISTE</Estatus><Aplicado>false</Aplicado><Error>Vale no encontrado</Error>" + ErrorUsuario + "</ValeDescuento>";
                        string Error = (bool)v["Aplicado"] ? "Vale aplicado" : (string)v["Estatus"] != "ACTIVO" ? "Vale " + ((string)v["Estatus"]).ToLower()
                            : DateTime.Today > DateTime.Parse((string)v["VigenteHasta"], CultureInfo.InvariantCulture) ? "Vale vencido" : "";
                        if (Error == "")
                        {
                            v["Aplicado"] = true;
                            v["Estatus"] = "APLICADO";
                            v["Folio"] = p["FolioDocumento"];
                            v["Transaccion"] = p["Transaccion"];
                            v["Agente"] = p["Agente"];
                            File.WriteAllText(Path.Combine(Ruta("Vales"), p["Vale"] + ".json"), v.ToJsonString());
                        }
                        return "<ValeDescuento>" + Campos(v) + (Error == "" ? "" : "<Error>" + Error + "</Error>") + ErrorUsuario + "</ValeDescuento>";
                    }
                case "ConsultaErrorSAT":
                    {
                        if (!Valido) return "<ErrorSAT>" + ErrorUsuario + "</ErrorSAT>";
                        var Errores = JsonNode.Parse(File.ReadAllText(Ruta("Errores"))).AsObject();
                        var Hallados = Errores.Where(e => p["MensajeError"].Contains(e.Key)).Select(e => e.Key + ": " + (string)e.Value);
                        return string.Join(Environment.NewLine, Hallados);
                    }
                case "ConsultaClaveProdServ":
                    {
                        bool Existe = Valido && JsonNode.Parse(File.ReadAllText(Ruta("ClavesProdServ"))).AsArray().Any(c => (string)c == p["ClaveProdServ"]);
                        return "<ClaveProdServ><Clave>" + SecurityElement.Escape(p["ClaveProdServ"]) + "</Clave><Valido>" + (Existe ? "true" : "false") + "</Valido>" + ErrorUsuario + "</ClaveProdServ>";
                    }
                default:
                    throw new InvalidOperationException("Operation " + Operacion + " not served");
            }
        }

        // The SAT's ConsultaCFDIService: "?re=…&rr=…&tt=…&id=…" answered from the PAC stand-in's
        // registry of stamped documents (one <UUID>.xml each, <UUID>.cancelado once cancelled).
        static string ConsultaSat(string Expresion)
        {
            var q = Expresion.TrimStart('?').Split('&').Select(a => a.Split('=')).Where(a => a.Length == 2).ToDictionary(a => a[0], a => a[1]);
            string Id = q.ContainsKey("id") ? q["id"].ToUpper() : "";
            string Archivo = Path.Combine(Ruta("RegistroPAC"), Path.GetFileName(Id) + ".xml");
            string Estado = "No Encontrado", Codigo = "N - 602: Comprobante no encontrado.", Cancelable = "", Cancelacion = "";
            if (Id != "" && File.Exists(Archivo))
            {
                XElement c = XDocument.Load(Archivo).Root;
                XNamespace cfdi = "http://www.sat.gob.mx/cfd/3";
                decimal Total;
                bool Coincide = (string)c.Element(cfdi + "Emisor").Attribute("Rfc") == q.GetValueOrDefault("re")
                    && (string)c.Element(cfdi + "Receptor").Attribute("Rfc") == q.GetValueOrDefault("rr")
                    && decimal.TryParse(q.GetValueOrDefault("tt"), NumberStyles.Number, CultureInfo.InvariantCulture, out Total)
                    && Total == decimal.Parse((string)c.Attribute("Total"), CultureInfo.InvariantCulture);
                if (Coincide)
                {
                    bool Cancelado = File.Exists(Path.Combine(Ruta("RegistroPAC"), Path.GetFileName(Id) + ".cancelado"));
                    Estado = Cancelado ? "Cancelado" : "Vigente";
                    Codigo = "S - Comprobante obtenido satisfactoriamente.";
                    Cancelable = "Cancelable sin aceptación";
                    Cancelacion = Cancelado ? "Cancelado sin aceptación" : "";
                }
            }
            return "<ConsultaResponse xmlns=\"http://tempuri.org/\"><ConsultaResult xmlns:a=\"http://schemas.datacontract.org/2004/07/Sat.Cfdi.Negocio.ConsultaCfdi.Servicio\">"
                + "<a:CodigoEstatus>" + Codigo + "</a:CodigoEstatus><a:EsCancelable>" + Cancelable + "</a:EsCancelable><a:Estado>" + Estado
                + "</a:Estado><a:EstatusCancelacion>" + Cancelacion + "</a:EstatusCancelacion></ConsultaResult></ConsultaResponse>";
        }

        static JsonNode LeeVale(string Vale)
        {
            string Archivo = Path.Combine(Ruta("Vales"), Path.GetFileName(Vale) + ".json");
            return File.Exists(Archivo) ? JsonNode.Parse(File.ReadAllText(Archivo)) : null;
        }

        static string Campos(JsonNode v)
        {
            return "<Sucursales>" + (string)v["Sucursales"] + "</Sucursales><Estatus>" + (string)v["Estatus"] + "</Estatus>"
                + "<Monto>" + ((decimal)v["Monto"]).ToString(CultureInfo.InvariantCulture) + "</Monto>"
                + "<VigenteDesde>" + (string)v["VigenteDesde"] + "</VigenteDesde><VigenteHasta>" + (string)v["VigenteHasta"] + "</VigenteHasta>"
                + "<Aplicado>" + ((bool)v["Aplicado"] ? "true" : "false") + "</Aplicado><AplicadoSucursal>" + (string)v["AplicadoSucursal"] + "</AplicadoSucursal>";
        }
    }
}
