// Example caller of the library: registers an employer and an employee on the REP, then reads the
// employees and the AFD back as separated lists and prints them.
// Run: mono examples/RepExemplo/bin/Debug/net48/RepExemplo.exe IP PORTA SENHA
using System;
using RepGalrenix;

namespace RepExemplo
{
    class Program
    {
        static void Main(string[] args)
        {
            string IP = args[0];
            int Porta = int.Parse(args[1]);
            int Senha = int.Parse(args[2]);
            string Hoje = DateTime.Now.ToString("yyyyMMdd");
            string Lista = "";

            using (REP Rep = new REP())
            {
                if (Rep.CadastrarEmpregador(IP, Porta, Senha, REP.eTipoDocumento.CNPJ, "12.345.678/0001-95", "", "EMPRESA EXEMPLO LTDA", "MATRIZ") == false) { Console.WriteLine(Rep.ErrorException.Message); }
                if (Rep.CadastrarEmpregado(IP, Porta, Senha, "123.45678.90-1", "JOAO DA SILVA", "1001", false) == false) { Console.WriteLine(Rep.ErrorException.Message); }

                if (Rep.LerEmpregados_ViaLista(IP, Porta, Senha, ref Lista, ";", Environment.NewLine)) { Console.WriteLine("Empregados:" + Environment.NewLine + Lista); }
                else { Console.WriteLine(Rep.ErrorException.Message); }

                if (Rep.LerAFD_ViaLista(IP, Porta, Senha, Hoje, Hoje, ref Lista, 0, ";", Environment.NewLine)) { Console.WriteLine("AFD:" + Environment.NewLine + Lista); }
                else { Console.WriteLine(Rep.ErrorException.Message); }
            }
        }
    }
}
