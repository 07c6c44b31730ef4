using System;
using System.Data;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using RepGalrenix;
using Xunit;

namespace RepGalrenix.Tests
{
    /// <summary>
    /// Each test drives the real REP class against a fresh device stand-in on a free loopback port.
    /// </summary>
    public class REPTests : IDisposable
    {
        #region Preparação
        const string IP = "127.0.0.1";
        const int SENHA = 1234;
        const string PIS1 = "012345678901", PIS2 = "098765432109";

        /// <summary>
        /// Port 0 lets the system choose a free port, and Porta reads back the port actually bound,
        /// so tests never compete for a fixed port.
        /// </summary>
        readonly cRepDispositivo _dispositivo = new cRepDispositivo(0, SENHA);
        readonly REP _rep = new REP();
        /// <summary>
        /// A unique file in the temp folder for the overloads that write their results to disk;
        /// Dispose deletes it after each test.
        /// </summary>
        readonly string _arquivo = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".txt");

        int Porta { get { return _dispositivo.Porta; } }

        public void Dispose()
        {
            _dispositivo.Dispose();
            File.Delete(_arquivo);
        }

        private void CadastrarDois()
        {
            Assert.True(_rep.CadastrarEmpregado(IP, Porta, SENHA, PIS1, "ANA", "11", true));
            Assert.True(_rep.CadastrarEmpregado(IP, Porta, SENHA, PIS2, "BIA", "22", false));
        }

        private static byte[] Template(byte Valor)
        {
            return Enumerable.Repeat(Valor, 512).ToArray();
        }

        private string[] LerArquivo()
        {
            // Reads the file as ISO-8859-1 (code page 28591), one byte per character.
            return File.ReadAllLines(_arquivo, Encoding.GetEncoding(28591));
        }

        private string LerConfiguracao(REP.eParamGetConfig Parametro)
        {
            string Valor = "";
            // The parameter's name is the assertion message, so a failure names the setting that
            // could not be read.
            Assert.True(_rep.LerConfiguracao(IP, Porta, SENHA, Parametro, ref Valor), Parametro.ToString());
            return Valor;
        }
        #endregion

        #region Empregador e empregados
        [Fact]
        public void CadastrarEmpregador_LidoDeVolta()
        {
            Assert.True(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CNPJ, "12.345.678/0001-95", "111222333444", "EMPRESA X", "MATRIZ"));
            Assert.Equal("EMPRESA X", LerConfiguracao(REP.eParamGetConfig.Empregador));
            // The CNPJ's punctuation is gone: it comes back as its 14 digits.
            Assert.Equal("12345678000195", LerConfiguracao(REP.eParamGetConfig.Documento));
        }

        [Fact]
        public void CadastrarEmpregado_NovoEAlterado()
        {
            CadastrarDois();
            Assert.True(_rep.CadastrarEmpregado(IP, Porta, SENHA, PIS1, "ANA MARIA", "33", false));
            string Lista = "";
            // Empty separators give the defaults the expected text shows: ';' between fields and
            // '|' between employees.
            Assert.True(_rep.LerEmpregados_ViaLista(IP, Porta, SENHA, ref Lista, "", ""));
            Assert.Equal(PIS1 + ";ANA MARIA;33;0|" + PIS2 + ";BIA;22;0", Lista);
        }

        [Fact]
        public void ExcluirEmpregado_SaiDaLista()
        {
            CadastrarDois();
            Assert.True(_rep.ExcluirEmpregado(IP, Porta, SENHA, PIS1));
            string Lista = "";
            Assert.True(_rep.LerEmpregados_ViaLista(IP, Porta, SENHA, ref Lista, "", ""));
            Assert.Equal(PIS2 + ";BIA;22;0", Lista);
        }

        [Fact]
        public void LerEmpregados_ArquivoListaETabela()
        {
            CadastrarDois();
            Assert.True(_rep.LerEmpregados(IP, Porta, SENHA, _arquivo, true));
            // The expected first line is 2 here. Each employee line starts with 1 and ends with
            // the flag sent: 1 for ANA, 0 for BIA.
            Assert.Equal(new[] { "2", "1;" + PIS1 + ";ANA;11;1", "1;" + PIS2 + ";BIA;22;0" }, LerArquivo());

            string Lista = "";
            Assert.True(_rep.LerEmpregados_ViaLista(IP, Porta, SENHA, ref Lista, "#", "\n"));
            Assert.Equal(PIS1 + "#ANA#11#1\n" + PIS2 + "#BIA#22#0", Lista);

            DataTable Tabela = null;
            Assert.True(_rep.LerEmpregados(IP, Porta, SENHA, ref Tabela));
            Assert.Equal(2, Tabela.Rows.Count);
            Assert.Equal("BIA", Tabela.Rows[1]["Nome"]);
            Assert.Equal("22", Tabela.Rows[1]["Cracha"]);
        }

        [Fact]
        public void LerEmpregado_PeloCracha_AchadoENaoAchado()
        {
            CadastrarDois();
            string PIS = null;
            Assert.True(_rep.LerEmpregado_PeloCracha(IP, Porta, SENHA, "22", ref PIS));
            Assert.Equal(PIS2, PIS);
            Assert.True(_rep.LerEmpregado_PeloCracha(IP, Porta, SENHA, "99", ref PIS));
            Assert.Equal("", PIS);
        }
        #endregion

        #region Configurações
        [Fact]
        public void EnviarConfiguracao_ValorSenhaERelogioLidosDeVolta()
        {
            Assert.True(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.PortaUDP, "3000"));
            Assert.Equal("3000", LerConfiguracao(REP.eParamGetConfig.PortaUDP));

            Assert.True(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.AjusteRelogio, "20300115103000"));
            Assert.StartsWith("2030011510", LerConfiguracao(REP.eParamGetConfig.HorarioAtual));

            Assert.True(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.Senha, "4321"));
            // Once the password is 4321, a command sent with 4321 works and one sent with the old
            // password is refused.
            Assert.True(_rep.ExcluirTodasBiometrias(IP, Porta, 4321));
            Assert.False(_rep.ExcluirTodasBiometrias(IP, Porta, SENHA));
        }

        [Fact]
        public void LerConfiguracao_ContaEmpregados()
        {
            CadastrarDois();
            Assert.Equal("2", LerConfiguracao(REP.eParamGetConfig.QtdeEmpregados));
        }

        [Fact]
        public void LerConfiguracoes_ArquivoListaETabela()
        {
            Assert.True(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CPF, "123.456.789-01", "", "FULANO", "SITIO"));
            Assert.True(_rep.LerConfiguracoes(IP, Porta, SENHA, _arquivo, true));
            string[] Linhas = LerArquivo();
            Assert.Equal("3", Linhas[0]);
            Assert.Contains("Local;SITIO", Linhas);

            string Lista = "";
            Assert.True(_rep.LerConfiguracoes_ViaLista(IP, Porta, SENHA, ref Lista, "=", "|"));
            // With '=' and '|', each parameter appears as Name=Value between bars; the bars on
            // both sides mean Empregador is neither the first nor the last entry.
            Assert.Contains("|Empregador=FULANO|", Lista);

            DataTable Tabela = null;
            Assert.True(_rep.LerConfiguracoes(IP, Porta, SENHA, ref Tabela));
            // TipoIdentificacao is left out; every other parameter is read.
            Assert.Equal(Enum.GetValues(typeof(REP.eParamGetConfig)).Length - 1, Tabela.Rows.Count);
            var Valores = Tabela.Rows.Cast<DataRow>().ToDictionary(r => (string)r["Parametro"], r => (string)r["Valor"]);
            Assert.Equal("127.0.0.1", Valores["EnderecoIP"]);
            // CPF is expected as type 2.
            Assert.Equal("2", Valores["TipoDocumento"]);
            // The 11-digit CPF comes back padded with zeros to 14 digits, and the empty CEI reads
            // as 12 zeros.
            Assert.Equal("00012345678901", Valores["Documento"]);
            Assert.Equal("000000000000", Valores["CEI"]);
            Assert.Equal("02-00-00-00-01-59", Valores["MacAddress"]);
            Assert.Equal("8", Valores["TamanhoMRP"]);
            Assert.Equal("00001000020000345", Valores["NumeroSerieCompleto"]);
            // Only the employer registration added an AFD record, so the current NSR is 1.
            Assert.Equal("1", Valores["NsrAtual"]);
        }
        #endregion

        #region AFD
        [Fact]
        public void LerAFD_ArquivoListaDesdeNSRETabela()
        {
            // The range runs from yesterday to tomorrow, so records made near midnight still fall
            // inside it.
            string Ontem = DateTime.Now.AddDays(-1).ToString("yyyyMMdd"), Amanha = DateTime.Now.AddDays(1).ToString("yyyyMMdd");
            Assert.True(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CNPJ, "12345678000195", "", "EMPRESA X", "MATRIZ"));
            Assert.True(_rep.CadastrarEmpregado(IP, Porta, SENHA, PIS1, "ANA", "11", false));
            Assert.True(_dispositivo.Marcar("11"));
            // Setting the clock to the present keeps every record's date inside the range. It also
            // adds a type 4 record for the adjustment, the fourth AFD record.
            Assert.True(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.AjusteRelogio, DateTime.Now.ToString("yyyyMMddHHmmss")));

            Assert.True(_rep.LerAFD(IP, Porta, SENHA, Ontem, Amanha, _arquivo));
            string[] Linhas = LerArquivo();
            // The character after the 9-digit NSR is the record type. The header is type 1, then
            // employer 2, employee 5, punch 3 and clock 4, in the order they were made.
            Assert.Equal(new[] { "1", "2", "5", "3", "4" }, Linhas.Take(5).Select(l => l.Substring(9, 1)));
            Assert.Equal(232, Linhas[0].Length);
            Assert.Equal("00000000011" + "12345678000195" + "000000000000" + "EMPRESA X", Linhas[0].Substring(0, 46));
            // In the punch line the PIS starts at character 23 and runs to the end.
            Assert.Equal(PIS1, Linhas[3].Substring(22));
            // The trailer holds 999999999, four counts and a final 9. Each count is 000000001
            // because exactly one record of each of types 2, 3, 4 and 5 was made.
            Assert.Equal("999999999000000001000000001000000001000000001" + "9", Linhas[5]);

            string Lista = "";
            Assert.True(_rep.LerAFD_ViaLista(IP, Porta, SENHA, Ontem, Amanha, ref Lista, 2, "", ""));
            string[] Registros = Lista.Split('|');
            // With 2 passed, the list has four entries: a first entry, records 3 and 4, and a
            // trailer. That trailer's counts 0, 1, 1, 0 match the single punch and clock records
            // it covers.
            Assert.Equal(4, Registros.Length);
            Assert.StartsWith("000000003;3;", Registros[1]);
            Assert.StartsWith("000000004;4;", Registros[2]);
            Assert.Equal("999999999;000000000;000000001;000000001;000000000;9", Registros[3]);

            DataTable Tabela = null;
            Assert.True(_rep.LerAFD(IP, Porta, SENHA, Ontem, Amanha, ref Tabela, 0));
            Assert.Equal(6, Tabela.Rows.Count);
            Assert.Equal("I", Tabela.Rows[2]["campo05"]);
            Assert.Equal("ANA", Tabela.Rows[2]["campo07"]);
        }
        #endregion

        #region Biometrias
        [Fact]
        public void CadastrarBiometria_TextoEBytes()
        {
            CadastrarDois();
            // A text template is bytes separated by commas. The empty items around 7,8,9 add no
            // bytes, and the template read back has 0 after them.
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, ",7,8,9,"));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(5)));
            int Quantidade = 0;
            byte[][] Biometrias = null;
            Assert.True(_rep.LerBiometriasEmpregado(IP, Porta, SENHA, PIS1, ref Quantidade, ref Biometrias));
            Assert.Equal(2, Quantidade);
            Assert.Equal(new byte[] { 7, 8, 9, 0 }, Biometrias[0].Take(4));
            Assert.Equal(Template(5), Biometrias[1]);
        }

        [Fact]
        public void ExcluirBiometriasEmpregado_SoDoEmpregado()
        {
            CadastrarDois();
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(1)));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS2, Template(2)));
            Assert.True(_rep.ExcluirBiometriasEmpregado(IP, Porta, SENHA, PIS1));
            int Quantidade = -1;
            string[] ListaPIS = null;
            byte[][] Biometrias = null;
            Assert.True(_rep.LerBiometrias(IP, Porta, SENHA, ref Quantidade, ref ListaPIS, ref Biometrias));
            Assert.Equal(new[] { PIS2 }, ListaPIS);
        }

        [Fact]
        public void ExcluirTodasBiometrias_NadaSobra()
        {
            CadastrarDois();
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(1)));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS2, Template(2)));
            Assert.True(_rep.ExcluirTodasBiometrias(IP, Porta, SENHA));
            Assert.Equal("0", LerConfiguracao(REP.eParamGetConfig.QtdeBiometrias));
        }

        [Fact]
        public void LerBiometriasEmpregado_ListaTabelaEArrays()
        {
            CadastrarDois();
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(1)));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(2)));
            string Um = string.Join(".", Template(1)), Dois = string.Join(".", Template(2));

            int Quantidade = 0;
            string Lista = "";
            Assert.True(_rep.LerBiometriasEmpregado(IP, Porta, SENHA, PIS1, ref Quantidade, ref Lista, ".", "=", "\n"));
            Assert.Equal(2, Quantidade);
            Assert.Equal(PIS1 + "=" + Um + "\n" + PIS1 + "=" + Dois, Lista);

            DataTable Tabela = null;
            Assert.True(_rep.LerBiometriasEmpregado(IP, Porta, SENHA, PIS1, ref Tabela));
            Assert.Equal(2, Tabela.Rows.Count);
            // The table holds each template as its bytes joined by commas.
            Assert.Equal(string.Join(",", Template(2)), Tabela.Rows[1]["Biometria"]);

            byte[][] Biometrias = null;
            Assert.True(_rep.LerBiometriasEmpregado(IP, Porta, SENHA, PIS2, ref Quantidade, ref Biometrias));
            // An employee with no templates is expected to give success, a count of 0 and an empty
            // array, not an error.
            Assert.Equal(0, Quantidade);
            Assert.Empty(Biometrias);
        }

        [Fact]
        public void LerBiometrias_ArquivoListaTabelaEArrays()
        {
            CadastrarDois();
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(1)));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(2)));
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS2, Template(3)));

            Assert.True(_rep.LerBiometrias(IP, Porta, SENHA, _arquivo, true));
            // The expected first line is 4 here. Each template line is 1, the PIS, and the bytes
            // joined by commas.
            Assert.Equal(new[] { "4", "1;" + PIS1 + ";" + string.Join(",", Template(1)), "1;" + PIS1 + ";" + string.Join(",", Template(2)), "1;" + PIS2 + ";" + string.Join(",", Template(3)) }, LerArquivo());

            int Quantidade = 0;
            string Lista = "";
            Assert.True(_rep.LerBiometrias_ViaLista(IP, Porta, SENHA, ref Quantidade, ref Lista, "", "", ""));
            Assert.Equal(3, Quantidade);
            Assert.Equal(3, Lista.Split('|').Length);
            // Empty separators give ';' between PIS and template, ',' between bytes and '|'
            // between entries.
            Assert.StartsWith(PIS2 + ";3,3,", Lista.Split('|')[2]);

            DataTable Tabela = null;
            Assert.True(_rep.LerBiometrias(IP, Porta, SENHA, ref Tabela));
            Assert.Equal(new[] { PIS1, PIS1, PIS2 }, Tabela.Rows.Cast<DataRow>().Select(r => (string)r["PIS"]));

            string[] ListaPIS = null;
            byte[][] Biometrias = null;
            Assert.True(_rep.LerBiometrias(IP, Porta, SENHA, ref Quantidade, ref ListaPIS, ref Biometrias));
            Assert.Equal(3, Quantidade);
            Assert.Equal(Template(3), Biometrias[2]);
        }
        #endregion

        #region Erros
        [Fact]
        public void SenhaErrada_Recusada()
        {
            Assert.False(_rep.CadastrarEmpregado(IP, Porta, SENHA + 1, PIS1, "ANA", "11", false));
            Assert.Equal("A senha informada não confere com a senha do REP.", _rep.ErrorException.Message);
        }

        [Fact]
        public void DispositivoMudo_Timeout()
        {
            // A socket bound on loopback that never reads or answers, so every request to its port
            // goes unanswered.
            using (UdpClient Mudo = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int PortaMuda = ((IPEndPoint)Mudo.Client.LocalEndPoint).Port;
                // A short interval and two tries keep the time spent waiting for the timeout
                // small.
                _rep.TimeoutIntervalo = 50;
                _rep.TimeoutQtdTentativas = 2;
                Assert.False(_rep.ExcluirTodasBiometrias(IP, PortaMuda, SENHA));
                Assert.Equal(string.Format("Ocorreu timeout de comunicação com 127.0.0.1:{0}", PortaMuda), _rep.ErrorException.Message);
            }
        }

        [Fact]
        public void ValidacoesDeEntrada_RecusadasAntesDeEnviar()
        {
            // Each invalid argument is refused, and the message names the field in quotes.
            Assert.False(_rep.CadastrarEmpregado(IP, Porta, SENHA, "0", "ANA", "11", false));
            Assert.Contains("'PIS'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarEmpregado(IP, Porta, SENHA, PIS1, "", "11", false));
            Assert.Contains("'Nome'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CNPJ, "0", "", "EMPRESA", "MATRIZ"));
            Assert.Contains("'Documento'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CNPJ, "1", "", "", "MATRIZ"));
            Assert.Contains("'RazaoSocial'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarEmpregador(IP, Porta, SENHA, REP.eTipoDocumento.CNPJ, "1", "", "EMPRESA", ""));
            Assert.Contains("'Local'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarEmpregador(IP, Porta, SENHA, (REP.eTipoDocumento)3, "1", "", "EMPRESA", "MATRIZ"));
            Assert.Contains("'TipoDoc'", _rep.ErrorException.Message);
            Assert.False(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, new byte[0]));
            Assert.Contains("em branco", _rep.ErrorException.Message);
            // 513 bytes is one over the 512 allowed.
            Assert.False(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, new byte[513]));
            Assert.Contains("512 bytes", _rep.ErrorException.Message);
            // 256 does not fit in a byte. This overload is expected to throw an exception of
            // exactly type Exception rather than return false.
            Assert.Throws<Exception>(() => _rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, "1,256"));
            Assert.Equal("0", LerConfiguracao(REP.eParamGetConfig.NsrAtual));
        }

        [Fact]
        public void Configuracao_ValoresRecusados()
        {
            // 30 February does not exist.
            Assert.False(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.AjusteRelogio, "20260230120000"));
            Assert.StartsWith("Formato de data inválido", _rep.ErrorException.Message);
            // Hour 24 is out of range.
            Assert.False(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.InicioHorarioVerao, "20261025240000"));
            Assert.StartsWith("Valor para Hora inválido", _rep.ErrorException.Message);
            Assert.False(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.PortaUDP, "0"));
            Assert.StartsWith("Porta UDP inválida", _rep.ErrorException.Message);
            // 300 cannot be an address octet.
            Assert.False(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.Roteador, "300.1.1.1"));
            // TipoIdentificacao is refused both for sending and for reading, and the message names
            // it in brackets.
            Assert.False(_rep.EnviarConfiguracao(IP, Porta, SENHA, REP.eParamSetConfig.TipoIdentificacao, "1"));
            Assert.Contains("[TipoIdentificacao]", _rep.ErrorException.Message);
            string Valor = "";
            Assert.False(_rep.LerConfiguracao(IP, Porta, SENHA, REP.eParamGetConfig.TipoIdentificacao, ref Valor));
            Assert.Contains("[TipoIdentificacao]", _rep.ErrorException.Message);
            Assert.Equal(Porta.ToString(), LerConfiguracao(REP.eParamGetConfig.PortaUDP));
        }

        [Fact]
        public void LerAFD_DatasRecusadas()
        {
            string Lista = "";
            // 31 February does not exist; next, month 13 is refused in the final date.
            Assert.False(_rep.LerAFD_ViaLista(IP, Porta, SENHA, "20260231", "20260301", ref Lista, 0, "", ""));
            Assert.StartsWith("Formato de data inicial inválido", _rep.ErrorException.Message);
            Assert.False(_rep.LerAFD_ViaLista(IP, Porta, SENHA, "20260101", "20261301", ref Lista, 0, "", ""));
            Assert.StartsWith("Valor para Mês Final inválido", _rep.ErrorException.Message);
            // A date of only four characters is refused as well.
            Assert.False(_rep.LerAFD_ViaLista(IP, Porta, SENHA, "2026", "20260101", ref Lista, 0, "", ""));
        }

        [Fact]
        public void StatusDoDispositivo_ViramMensagens()
        {
            Assert.False(_rep.ExcluirEmpregado(IP, Porta, SENHA, PIS1));
            Assert.Equal("O empregado informado não existe no REP.", _rep.ErrorException.Message);
            CadastrarDois();
            Assert.True(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS1, Template(1)));
            Assert.False(_rep.CadastrarBiometria(IP, Porta, SENHA, PIS2, Template(1)));
            Assert.Equal("A biometria informada já existe no REP.", _rep.ErrorException.Message);
        }

        [Fact]
        public void LogDiario_RecebeMensagemDeFalha()
        {
            // 'abc' fails with the message that the PIS cannot be 0.
            Assert.False(_rep.ExcluirEmpregado(IP, Porta, SENHA, "abc"));
            // The log is a file named by today's date, read from the working directory. Its last
            // line ends with the method name and the failure message.
            string Log = "RepGalrenix_" + DateTime.Now.ToString("yyyyMMdd") + ".txt";
            Assert.EndsWith("ExcluirEmpregado - O campo 'PIS' não pode ser 0 (zero)!", File.ReadAllLines(Log, Encoding.GetEncoding(28591)).Last());
        }
        #endregion
    }
}
