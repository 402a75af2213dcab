/*
 * Reads the numeric operation type from the sixth command-line argument and hands the whole
 * argument array to one of seven handler classes chosen by that number. Each handler reports
 * success as a bool and leaves any message in its Error property. Main prints that message on
 * failure. The exit code is 0 on success and 1 on bad usage or any handler failure.
 */
using System;

namespace ZalreDex
{
    class Program
    {
        const string Uso = "Uso: ZalreDex.exe <base[|dsn]> <arg1> <arg2> <arg3> <arg4> <tipo> [arg6] [arg7]";

        static int Main(string[] args)
        {
            int Tipo;
            // The type must be present and must parse as an integer before anything runs. For
            // example, "ZalreDex.exe base a b c d 201" gives Tipo 201, while five arguments or a
            // tipo of "x" only print the usage line.
            if (args.Length < 6 || !int.TryParse(args[5], out Tipo))
            {
                Console.WriteLine(Uso);
                return 1;
            }
            bool Resultado;
            string Error;
            // Every branch passes the full args array, so each handler reads its own arguments by
            // position. Tipo only picks the class, except for the validation branch, which also
            // receives it.
            switch (Tipo)
            {
                case 1:
                case 2:
                case 3:
                case 4:
                case 5:
                    Facturacion Factura = new Facturacion();
                    Resultado = Factura.GeneraFactura(args);
                    Error = Factura.Error;
                    break;
                case 201:
                    RegistroCobro Cobro = new RegistroCobro();
                    Resultado = Cobro.GeneraCobro(args);
                    Error = Cobro.Error;
                    break;
                case 100:
                case 101:
                case 102:
                    ValidacionSAT Validacion = new ValidacionSAT();
                    Resultado = Validacion.ValidaDocumento(args, Tipo);
                    Error = Validacion.Error;
                    break;
                case 401:
                case 402:
                case 403:
                case 404:
                case 405:
                case 203:
                    SolicitudCancelacion Cancelacion = new SolicitudCancelacion();
                    Resultado = Cancelacion.GeneraSolicitudCancelacion(args);
                    Error = Cancelacion.Error;
                    break;
                case 501:
                case 502:
                case 503:
                case 504:
                case 505:
                case 204:
                    ValidacionEstatus Estatus = new ValidacionEstatus();
                    Resultado = Estatus.ValidaEstatusDocumento(args);
                    Error = Estatus.Error;
                    break;
                case 600:
                case 601:
                    ValeDescuento Vale = new ValeDescuento();
                    Resultado = Vale.ProcesoVale(args);
                    Error = Vale.Error;
                    break;
                case 700:
                    EnvioCorreo Correo = new EnvioCorreo();
                    Resultado = Correo.EnviaCorreo(args);
                    Error = Correo.Error;
                    break;
                // An unknown type is treated like a missing argument: nothing runs, the usage line
                // is printed and the exit code is 1.
                default:
                    Console.WriteLine(Uso);
                    return 1;
            }
            // Nothing is printed on success. On failure only the handler's Error text reaches the
            // console.
            if (!Resultado)
            {
                Console.WriteLine(Error);
                return 1;
            }
            return 0;
        }
    }
}
