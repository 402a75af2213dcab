// Stand-in for the Scisa eFact SDK: the licence (which it cannot check, so it is never valid),
// the CSD, sealing, and the PAC/SAT, which here is a registry of stamped documents kept in the
// folder of the setting "RegistroPAC" (one <UUID>.xml per stamp, <UUID>.cancelado once
// cancelled, sellos/<hash> for each seal stamped).
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Crypto.Parameters;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Scisa.eFact.SDK.Comun;
using Scisa.eFact.SDK3.CFDI;

namespace Scisa.eFact.SDK.Comun
{
    public class Licencia
    {
        public string RFC;
        public string Serie;
        public long FolioInicial;
        public long FolioFinal;
        public string ClaveLicenciaSDK;
        public string PACUsuario;
        public string PACContraseña;

        // The stand-in cannot check the maker's keys: no licence is valid here.
        public bool EsValida() { return false; }
    }

    public class CertificadoSelloDigital
    {
        public X509Certificate Certificado;
        internal AsymmetricKeyParameter LlavePrivada;

        public string NoCertificado { get { return Numero(Certificado); } }
        public string Rfc { get { return RfcDe(Certificado); } }

        // The CSD's DER certificate and its password-protected PKCS#8 DER key.
        public static CertificadoSelloDigital CargarDesdeArchivo(string Certificado, string Llave, string Contraseña)
        {
            CertificadoSelloDigital c = new CertificadoSelloDigital();
            c.Certificado = new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Certificado));
            try
            {
                c.LlavePrivada = PrivateKeyFactory.DecryptKey(Contraseña.ToCharArray(), File.ReadAllBytes(Llave));
            }
            catch (Exception ex)
            {
                throw new CryptographicException("La contraseña de la llave privada no es correcta. " + ex.Message);
            }
            RsaKeyParameters Publica = (RsaKeyParameters)c.Certificado.GetPublicKey();
            if (!((RsaKeyParameters)c.LlavePrivada).Modulus.Equals(Publica.Modulus))
                throw new CryptographicException("La llave privada no corresponde al certificado.");
            return c;
        }

        // SAT serials are the ASCII digits of the certificate number.
        internal static string Numero(X509Certificate x)
        {
            byte[] b = x.SerialNumber.ToByteArrayUnsigned();
            return b.All(d => d >= '0' && d <= '9') ? Encoding.ASCII.GetString(b) : x.SerialNumber.ToString(16);
        }

        // SAT certificates carry "RFC / CURP" in x500UniqueIdentifier.
        internal static string RfcDe(X509Certificate x)
        {
            var Valores = x.SubjectDN.GetValueList(new DerObjectIdentifier("2.5.4.45"));
            return Valores.Count == 0 ? "" : Valores[0].ToString().Split('/')[0].Trim();
        }
    }
}

namespace Scisa.eFact.SDK3
{
    public class CancelcionServiceResponse
    {
        public string CodigoError = "";
        public string Mensaje = "";
        public string XmlAcuseSAT = "";
    }

    public class eFact
    {
        public static int PACTimeout;
        public static bool TestMode;
        const string RfcPac = "SPR190613I52";

        static readonly string Registro = CreaRegistro();

        static string CreaRegistro()
        {
            string r = ConfigurationManager.AppSettings["RegistroPAC"] ?? Path.Combine(Path.GetTempPath(), "registro-pac");
            Directory.CreateDirectory(Path.Combine(r, "sellos"));
            return r;
        }

        static Comprobante Copia(Comprobante c) { return Comprobante.Deserialize(c.Serialize(false)); }

        static byte[] Firma(AsymmetricKeyParameter Llave, string Cadena)
        {
            ISigner s = SignerUtilities.GetSigner("SHA256withRSA");
            s.Init(true, Llave);
            byte[] b = Encoding.UTF8.GetBytes(Cadena);
            s.BlockUpdate(b, 0, b.Length);
            return s.GenerateSignature();
        }

        public static Comprobante FirmarComprobante(Licencia Licencia, CertificadoSelloDigital Csd, Comprobante c)
        {
            Comprobante f = Copia(c);
            f.NoCertificado = Csd.NoCertificado;
            f.Certificado = Convert.ToBase64String(Csd.Certificado.GetEncoded());
            f.Sello = Convert.ToBase64String(Firma(Csd.LlavePrivada, Cadena.DeComprobante(f)));
            return f;
        }

        static string Huella(string Sello)
        {
            using (SHA256 h = SHA256.Create())
                return BitConverter.ToString(h.ComputeHash(Encoding.ASCII.GetBytes(Sello ?? ""))).Replace("-", "");
        }

        static Exception Rechazo(string Codigo, string Errores)
        {
            return new Exception("Error al timbrar el comprobante. Codigo=" + Codigo + " ErroresVerificacion=" + Errores);
        }

        // The PAC: checks the seal against the certificate and the issuer against the
        // certificate's RFC, then adds TimbreFiscalDigital 1.1 and keeps the stamped XML.
        public static Comprobante TimbrarComprobante(Licencia Licencia, Comprobante c)
        {
            X509Certificate x;
            try
            {
                x = new X509CertificateParser().ReadCertificate(Convert.FromBase64String(c.Certificado));
                ISigner s = SignerUtilities.GetSigner("SHA256withRSA");
                s.Init(false, x.GetPublicKey());
                byte[] b = Encoding.UTF8.GetBytes(Cadena.DeComprobante(c));
                s.BlockUpdate(b, 0, b.Length);
                if (!s.VerifySignature(Convert.FromBase64String(c.Sello)) || CertificadoSelloDigital.Numero(x) != c.NoCertificado) throw new Exception();
            }
            catch (Exception)
            {
                throw Rechazo("302", "CFDI33102 Sello mal formado o inválido: el resultado de la digestión no es igual a la desencripción del sello.");
            }
            // Only the seal, the certificate number and the issuer's RFC are checked here. A real
            // PAC also validates the document against the SAT's schema and rules, so this stub may
            // stamp documents a real PAC would refuse.
            if (c.Emisor == null || CertificadoSelloDigital.RfcDe(x) != c.Emisor.Rfc)
                throw Rechazo("303", "Sello no corresponde a emisor: el RFC del emisor no es el del certificado.");
            string Indice = Path.Combine(Registro, "sellos", Huella(c.Sello));
            if (File.Exists(Indice))
                throw Rechazo("003", "Comprobante timbrado previamente. UUID=" + File.ReadAllText(Indice));

            Comprobante t = Copia(c);
            TimbreFiscalDigital Timbre = new TimbreFiscalDigital
            {
                UUID = Guid.NewGuid().ToString().ToUpper(),
                FechaTimbrado = DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"),
                RfcProvCertif = RfcPac,
                SelloCFD = c.Sello,
            };
            AsymmetricKeyParameter LlavePac;
            // The SAT seal is signed with a self-generated, self-signed key pair kept as pac.key
            // and pac.cer in the registry. It therefore verifies only against that certificate,
            // not against any certificate the SAT issues.
            X509Certificate CertificadoPac = Pac(out LlavePac);
            Timbre.NoCertificadoSAT = CertificadoSelloDigital.Numero(CertificadoPac);
            Timbre.SelloSAT = Convert.ToBase64String(Firma(LlavePac, Timbre.CadenaOriginalTimbreFiscalDigital));
            t.AgregarComplementoTimbre(Timbre);
            t.GuardarArchivo(Path.Combine(Registro, Timbre.UUID + ".xml"), false);
            File.WriteAllText(Indice, Timbre.UUID);
            return t;
        }

        public static Comprobante CFDIRecoveryComprobante(Licencia Licencia, Comprobante c)
        {
            string Indice = Path.Combine(Registro, "sellos", Huella(c.Sello));
            if (!File.Exists(Indice)) throw Rechazo("004", "El comprobante no ha sido timbrado.");
            return Comprobante.CargarArchivo(Path.Combine(Registro, File.ReadAllText(Indice) + ".xml"));
        }

        // The PAC's own certificate, made once and kept in the registry.
        static X509Certificate Pac(out AsymmetricKeyParameter Llave)
        {
            string Cer = Path.Combine(Registro, "pac.cer"), Key = Path.Combine(Registro, "pac.key");
            if (!File.Exists(Cer))
            {
                RsaKeyPairGenerator g = new RsaKeyPairGenerator();
                g.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
                AsymmetricCipherKeyPair Par = g.GenerateKeyPair();
                X509V3CertificateGenerator Generador = new X509V3CertificateGenerator();
                X509Name Nombre = new X509Name("CN=PAC STAND-IN");
                Generador.SetSerialNumber(new BigInteger(1, Encoding.ASCII.GetBytes("20001000000300022323")));
                Generador.SetIssuerDN(Nombre);
                Generador.SetSubjectDN(Nombre);
                Generador.SetNotBefore(DateTime.UtcNow.AddDays(-1));
                Generador.SetNotAfter(DateTime.UtcNow.AddYears(10));
                Generador.SetPublicKey(Par.Public);
                X509Certificate Nuevo = Generador.Generate(new Asn1SignatureFactory("SHA256WITHRSA", Par.Private));
                string Temporal = Path.Combine(Registro, Guid.NewGuid().ToString("N"));
                File.WriteAllBytes(Temporal + ".key", PrivateKeyInfoFactory.CreatePrivateKeyInfo(Par.Private).GetDerEncoded());
                File.WriteAllBytes(Temporal + ".cer", Nuevo.GetEncoded());
                try
                {
                    File.Move(Temporal + ".key", Key);
                    File.Move(Temporal + ".cer", Cer);
                }
                catch (IOException)
                {
                }
            }
            Llave = PrivateKeyFactory.CreateKey(File.ReadAllBytes(Key));
            return new X509CertificateParser().ReadCertificate(File.ReadAllBytes(Cer));
        }

        static string UuidDe(Comprobante c)
        {
            try { return TimbreFiscalDigital.Deserialize(c).UUID; }
            catch (InvalidOperationException) { return ""; }
        }

        // The SAT's cancellation: 201 cancelled now, 202 already cancelled, 205 UUID not known.
        public static CancelcionServiceResponse SolicitudCancelacion(Licencia Licencia, CertificadoSelloDigital Csd, Comprobante c, System.Net.WebProxy Proxy)
        {
            string Uuid = UuidDe(c);
            string Estatus;
            if (Csd == null || Csd.Certificado == null || c.Emisor == null || Csd.Rfc != c.Emisor.Rfc) Estatus = "203";
            else if (Uuid == "" || !File.Exists(Path.Combine(Registro, Uuid + ".xml"))) Estatus = "205";
            else if (File.Exists(Path.Combine(Registro, Uuid + ".cancelado"))) Estatus = "202";
            else
            {
                File.WriteAllText(Path.Combine(Registro, Uuid + ".cancelado"), DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss"));
                Estatus = "201";
            }
            CancelcionServiceResponse r = new CancelcionServiceResponse();
            r.Mensaje = Estatus == "201" ? "Solicitud de cancelación recibida" : Estatus == "202" ? "UUID previamente cancelado"
                : Estatus == "205" ? "UUID no existe" : "UUID no corresponde con el emisor";
            r.CodigoError = Estatus == "201" || Estatus == "202" ? "" : Estatus;
            r.XmlAcuseSAT = "<?xml version=\"1.0\" encoding=\"utf-8\"?><Acuse Fecha=\"" + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:ss") + "\" RfcEmisor=\""
                + (c.Emisor == null ? "" : c.Emisor.Rfc) + "\"><Folios><UUID>" + Uuid + "</UUID><EstatusUUID>" + Estatus + "</EstatusUUID></Folios></Acuse>";
            return r;
        }

        // The SAT's status of a stamped document: Vigente, Cancelado or No Encontrado.
        public static string ConsultaQRSAT(Licencia Licencia, Comprobante c, System.Net.WebProxy Proxy)
        {
            string Uuid = UuidDe(c);
            string Archivo = Path.Combine(Registro, Uuid + ".xml");
            if (Uuid == "" || !File.Exists(Archivo)) return "No Encontrado";
            Comprobante r = Comprobante.CargarArchivo(Archivo);
            if (r.Emisor.Rfc != c.Emisor.Rfc || r.Receptor.Rfc != c.Receptor.Rfc || r.Total != c.Total) return "No Encontrado";
            return File.Exists(Path.Combine(Registro, Uuid + ".cancelado")) ? "Cancelado" : "Vigente";
        }
    }
}
