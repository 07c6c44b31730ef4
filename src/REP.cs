/*
 * Drives a time-clock device over UDP and is exposed to COM callers. Each public call checks its
 * arguments and builds a byte array that starts with a command code, followed by fields at fixed
 * offsets: BCD numbers, padded strings and host-order integers. EnviarDadosSYNC sends it through
 * the shared sockUDP using the current timeout settings, checks the reply's status byte and uses
 * eSentidoDados to pick the parser for the reply. Multi-record reads loop one request per record
 * and write each record into a file, DataTable or list sink, which Fechar hands back through ref
 * parameters. Most failures return false, store the exception in ErrorException and append its
 * message to the shared log.
 */
using System;
using System.Data;
using System.Reflection;
using System.Text;
using System.Runtime.InteropServices;

namespace RepGalrenix
{
    #region CLASSE REP
    [Guid("8B0EBD60-7499-482d-B1CC-07AFBCEF4231")]
    [ComVisible(true)]
    [ClassInterface(ClassInterfaceType.AutoDual)]
    [ProgId("RepGalrenix.REP")]
    public class REP : IDisposable
    {
        /// <summary>
        /// Created once in the constructor with the same log object, and used by every command that
        /// EnviarDadosSYNC sends.
        /// </summary>
        private sockUDP _sock;

        /// <summary>
        /// Named after the executing assembly plus ".txt". Almost every catch block in the class
        /// appends the exception message here.
        /// </summary>
        private cLogDiario _log;

        #region PROPRIEDADES
        /// <summary>
        /// Holds the most recent error. Nothing in the class resets it on success, so it is
        /// meaningful only right after a call returns false.
        /// </summary>
        public Exception ErrorException { get; set; }

        /// <summary>
        /// Attempt count passed to the socket layer on every send. LerConfiguracoes changes it for
        /// a while and restores the saved value on both its success and failure paths.
        /// </summary>
        public int TimeoutQtdTentativas { get; set; }

        /// <summary>
        /// Interval passed to the socket layer with every send, next to the attempt count. The
        /// constructor sets it to 2000 and LerConfiguracoes changes it temporarily.
        /// </summary>
        public int TimeoutIntervalo { get; set; }

        #endregion

        #region DECLARAÇÕES PRIVADAS
        /// <summary>
        /// Supplies the BCD conversions, string-to-byte copies, TirarCaracteresEstranhos,
        /// TirarEspacos and the password scrambling used to build and read packets.
        /// </summary>
        cFuncoes _funcoes = new cFuncoes();

        /// <summary>
        /// These must be const because TratarRespostaDeLeitura uses them as case labels.
        /// ConfigCabecalho is also the request LerAFD sends first to get the header that opens the
        /// AFD sink.
        /// </summary>
        private const byte ConfigCabecalho = Defines.GET_CABECALHO;
        private const byte ConfigVersaoRevisao = Defines.GET_VERSAO;
        #endregion

        #region ENUMERACOES
        /// <summary>
        /// The numeric value of each member is written as byte 0 of the packet built by the
        /// FormatarDadosEnviar* methods, so these values are the device's set-command codes.
        /// </summary>
        [ComVisible(true)]
        public enum eParamSetConfig
        {
            EnderecoIP = 1,
            PortaUDP = 2,
            MascaraRede = 3,
            Roteador = 4,
            TipoIdentificacao = 5,
            InicioHorarioVerao = 6,
            FimHorarioVerao = 7,
            Senha = 8,
            Reiniciar = 9,
            AjusteRelogio = 10,
            TextoDoDisplay = 11,
            TipoBiometria = 12
        };

        /// <summary>
        /// Each value is sent as the one-byte read request and is also compared with byte 0 of the
        /// reply to choose a formatter. Every value must fit in a byte; the largest here is 225.
        /// </summary>
        [ComVisible(true)]
        public enum eParamGetConfig
        {
            EnderecoIP = 101,
            PortaUDP = 102,
            MascaraRede = 103,
            Roteador = 104,
            TipoIdentificacao = 105,
            InicioHorarioVerao = 106,
            FimHorarioVerao = 107,
            HorarioAtual = 110,
            TipoBiometria = 112,
            TipoLeitor = 113,
            NumeroSerie = 201,
            Empregador = 202,
            Documento = 203,
            Local = 204,
            QtdeEmpregados = 205,
            QtdeLancamentos = 206,
            InicioOperacao = 207,
            UltimoRegistro = 208,
            NsrAtual = 209,
            RegistrosLivres = 210,
            TamanhoMRP = 211,
            EspacoLivre = 212,
            MacAddress = 213,
            NumeroModelo = 214,
            NumeroFabricante = 215,
            CEI = 216,
            TipoDocumento = 217,
            StatusPapel = 218,
            NumeroSerieCompleto = 219,
            QtdeBiometrias = 221,
            BiometriasLivres = 222,
            ModeloBiometrico = 223,
            VersaoBiometrico = 224,
            NumeroSerieBiometrico = 225
        }

        /// <summary>
        /// Cast to byte, checked against the two document-type constants, and written at byte 1 of
        /// the employer packet.
        /// </summary>
        [ComVisible(true)]
        public enum eTipoDocumento
        {
            CNPJ = 1,
            CPF = 2
        }

        /// <summary>
        /// Tells EnviarDadosSYNC which parser handles a reply. Enviando has no case there, so for
        /// sends only the status byte is checked and no value comes back.
        /// </summary>
        private enum eSentidoDados
        {
            Enviando = 1,
            Recebendo = 2,
            LerAFD = 3,
            LerEmpregados = 4,
            LerEmpregado_PeloCracha = 5,
            LerBioEmpregado = 6
        }

        /// <summary>
        /// Used only by the biometric reads, which choose their sink from this value. The AFD,
        /// employee and configuration reads instead choose by whether the file name or Tabela is
        /// null.
        /// </summary>
        private enum eTipoListaDados
        {
            Arquivo = 1,
            Lista = 2,
            DataTable = 3,
            ByteArray = 4
        }
        #endregion

        #region CONSTRUTORES
        /// <summary>
        /// Defaults of 2000 and 4 apply to every call until the caller changes the properties.
        /// </summary>
        public REP()
        {
            TimeoutIntervalo = 2000;

            TimeoutQtdTentativas = 4;

            _log = new cLogDiario(Assembly.GetExecutingAssembly().GetName().Name + ".txt");

            _sock = new sockUDP(_log);
        }
        #endregion

        #region METODOS PÚBLICOS

        #region INTERFACE

        /// <summary>
        /// Builds a 265-byte packet: command, document type, document as 7 BCD bytes at offset 2,
        /// CEI as 6 BCD bytes at offset 9, company name in 150 bytes at offset 15 and Local in 100
        /// bytes at offset 165. The last field ends exactly at byte 264.
        /// </summary>
        [DispId(1)]
        [ComVisible(true)]
        public bool CadastrarEmpregador(string IP, int Porta, int Senha, REP.eTipoDocumento TipoDoc, string Documento, string CEI, string RazaoSocial, string Local)
        {
            long doc = 0, cei = 0;
            byte[] bytes, bytes2, bytes3;
            string retorno;
            try
            {

                // Any enum value outside the two document-type codes is rejected before anything
                // is sent.
                if ((byte)TipoDoc != Defines.TIPO_DOC_CNPJ && (byte)TipoDoc != Defines.TIPO_DOC_CPF) { throw new Exception(string.Format("O campo 'TipoDoc' informado [{0}] não é válido!", ((byte)TipoDoc))); }
                // If the value left by TirarCaracteresEstranhos does not parse as Int64, TryParse
                // leaves doc at 0. Non-numeric and zero documents therefore both fail with the
                // same message.
                doc = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(Documento), out doc); if (doc == 0) { throw new Exception("O campo 'Documento' não pode ser 0 (zero)!"); }
                // CEI is optional. A value that is empty or does not parse stays 0 and goes out as
                // twelve zero digits.
                cei = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(CEI), out cei);
                if (string.IsNullOrEmpty(RazaoSocial)) { throw new Exception("O campo 'RazaoSocial' não pode estar em branco!"); }
                if (string.IsNullOrEmpty(Local)) { throw new Exception("O campo 'Local' não pode estar em branco!"); }


                bytes = new byte[265];
                bytes[0] = Defines.SEND_ALT_EMPREGADOR;
                bytes[1] = (byte)TipoDoc;
                bytes2 = new byte[1];
                // The conversion fills bytes2 through ref. 14 decimal digits at two per byte give
                // the 7 bytes copied next.
                _funcoes.ConverterInt64ParaBCD(doc, ref bytes2, 14);
                Array.Copy(bytes2, 0, bytes, 2, 7);
                bytes3 = new byte[1];
                _funcoes.ConverterInt64ParaBCD(cei, ref bytes3, 12);
                Array.Copy(bytes3, 0, bytes, 9, 6);
                _funcoes.CopiarStringParaByteArray(RazaoSocial, 150, bytes, 15);
                _funcoes.CopiarStringParaByteArray(Local, 100, bytes, 165);


                retorno = "";
                // Enviando means success depends only on the reply's status byte. retorno is never
                // filled.
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Builds an 80-byte packet: command, PIS as 6 BCD bytes at offset 1, Nome in 52 bytes at
        /// offset 7, Cracha in 20 bytes at offset 59 and a biometrics flag in the last byte. Cracha
        /// is not validated here.
        /// </summary>
        [ComVisible(true)]
        [DispId(2)]
        public bool CadastrarEmpregado(string IP, int Porta, int Senha, string PIS, string Nome, string Cracha, bool PossuiBiometria)
        {
            long pis = 0;
            byte[] bytes, bytes2;
            string retorno;
            try
            {
                // PIS values that are non-numeric or zero both end up as 0 and are rejected.
                // Twelve digits fit the 6 BCD bytes.
                pis = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(PIS), out pis); if (pis == 0) { throw new Exception("O campo 'PIS' não pode ser 0 (zero)!"); }
                if (string.IsNullOrEmpty(Nome)) { throw new Exception("O campo 'Nome' não pode estar em branco!"); }


                bytes = new byte[80];
                bytes[0] = Defines.SEND_ALT_EMPREGADO;
                bytes2 = new byte[1];
                _funcoes.ConverterInt64ParaBCD(pis, ref bytes2, 12);
                Array.Copy(bytes2, 0, bytes, 1, 6);
                _funcoes.CopiarStringParaByteArray(Nome, 52, bytes, 7);
                _funcoes.CopiarStringParaByteArray(Cracha, 20, bytes, 59);
                // Byte 79 is 1 when the employee has biometrics and 0 otherwise.
                bytes[79] = (byte)(PossuiBiometria == true ? 1 : 0);


                retorno = "";
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Sends a 7-byte packet: the delete command and the PIS in 6 BCD bytes.
        /// </summary>
        [DispId(3)]
        [ComVisible(true)]
        public bool ExcluirEmpregado(string IP, int Porta, int Senha, string PIS)
        {
            long pis = 0;
            byte[] bytes, bytes2;
            string retorno;
            try
            {
                pis = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(PIS), out pis); if (pis == 0) { throw new Exception("O campo 'PIS' não pode ser 0 (zero)!"); }


                bytes = new byte[7];
                bytes[0] = Defines.SEND_EXC_EMPREGADO;
                bytes2 = new byte[1];
                _funcoes.ConverterInt64ParaBCD(pis, ref bytes2, 12);
                Array.Copy(bytes2, 0, bytes, 1, 6);


                retorno = "";
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Writes the AFD for the date range to ArquivoAFD. Tabela stays null and NSR is 0, so the
        /// read starts at record 1.
        /// </summary>
        [DispId(4)]
        [ComVisible(true)]
        public bool LerAFD(string IP, int Porta, int Senha, string DataInicial, string DataFinal, string ArquivoAFD)
        {
            try
            {
                DataTable Tabela = null;
                string Lista = null;
                return LerAFD(IP, Porta, Senha, DataInicial, DataFinal, ArquivoAFD, ref Tabela, 0, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Sends the employee list to the file sink. AdicionarCabecalho is passed on to the sink's
        /// Abrir.
        /// </summary>
        [DispId(5)]
        [ComVisible(true)]
        public bool LerEmpregados(string IP, int Porta, int Senha, string Arquivo, bool AdicionarCabecalho)
        {
            try
            {
                DataTable Tabela = null;
                string Lista = null;
                return LerEmpregados(IP, Porta, Senha, AdicionarCabecalho, Arquivo, ref Tabela, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Builds the packet that matches Parametro. The formatter replaces the one-byte array and
        /// sets ErrorException when it refuses the value.
        /// </summary>
        [ComVisible(true)]
        [DispId(6)]
        public bool EnviarConfiguracao(string IP, int Porta, int Senha, REP.eParamSetConfig Parametro, string Valor)
        {
            byte[] array;
            try
            {
                array = new byte[1];


                if (FormatarDadosEnviarConfiguracao(Parametro, Valor, ref array) == false) { return false; }


                // Valor is passed only to fill the ref string parameter. With Enviando no parser
                // writes to it.
                return EnviarDadosSYNC(IP, Porta, Senha, array, ref Valor, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(e.Message); return false; }
        }

        /// <summary>
        /// Only values declared in eParamGetConfig are accepted. An integer cast from COM that is
        /// not a member is rejected before any packet is built.
        /// </summary>
        [ComVisible(true)]
        [DispId(7)]
        public bool LerConfiguracao(string IP, int Porta, int Senha, REP.eParamGetConfig Parametro, ref string Valor)
        {
            try
            {
                bool bContinuar = false;
                foreach (var number in Enum.GetValues(typeof(eParamGetConfig)))
                { if (Parametro == (eParamGetConfig)number) { bContinuar = true; break; } }
                if (bContinuar == false) { throw new Exception(); }

                // The cast to byte cannot lose bits because every member is at most 225.
                return LerConfiguracao(IP, Porta, Senha, (byte)Parametro, ref Valor);
            }
            catch { ErrorException = new Exception(string.Format("Parâmetro de configuração não reconhecido=[{0}]", Parametro.ToString())); return false; }
        }

        /// <summary>
        /// NSR is the last record the caller already holds. The inner LerAFD requests NSR+1 onward,
        /// so a caller can resume an interrupted read. Both file and table are null, so records go
        /// to a list built with the given separators.
        /// </summary>
        [ComVisible(true)]
        [DispId(8)]
        public bool LerAFD_ViaLista(string IP, int Porta, int Senha, string DataInicial, string DataFinal, ref string Lista, int NSR, string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                DataTable Tabela = null;
                string ArquivoAFD = null;
                return LerAFD(IP, Porta, Senha, DataInicial, DataFinal, ArquivoAFD, ref Tabela, NSR, ref Lista, SeparadorCampo, SeparadorRegistro);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// File and table are null, so the list sink is used. Each record has the form
        /// PIS;Nome;Cracha;biometrics flag.
        /// </summary>
        [DispId(9)]
        [ComVisible(true)]
        public bool LerEmpregados_ViaLista(string IP, int Porta, int Senha, ref string Lista, string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                DataTable Tabela = null;
                return LerEmpregados(IP, Porta, Senha, false, null, ref Tabela, ref Lista, SeparadorCampo, SeparadorRegistro);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Writes one "Name;value" line per readable parameter to Arquivo.
        /// </summary>
        [ComVisible(true)]
        [DispId(10)]
        public bool LerConfiguracoes(string IP, int Porta, int Senha, string Arquivo, bool AdicionarCabecalho)
        {
            try
            {
                DataTable Tabela = null;
                string Lista = null;
                return LerConfiguracoes(IP, Porta, Senha, Arquivo, AdicionarCabecalho, ref Tabela, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Same collection as the file form, joined into Lista with the caller's separators.
        /// </summary>
        [ComVisible(true)]
        [DispId(11)]
        public bool LerConfiguracoes_ViaLista(string IP, int Porta, int Senha, ref string Lista, string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                DataTable Tabela = null;
                string Arquivo = null;
                return LerConfiguracoes(IP, Porta, Senha, Arquivo, false, ref Tabela, ref Lista, SeparadorCampo, SeparadorRegistro);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Sends a 21-byte packet: command plus Cracha in 20 bytes. When the device reports no
        /// match, the status check lets the reply through and the parser leaves retorno empty, so
        /// the call returns true with PIS set to "".
        /// </summary>
        [ComVisible(true)]
        [DispId(12)]
        public bool LerEmpregado_PeloCracha(string IP, int Porta, int Senha, string Cracha, ref string PIS)
        {
            try
            {
                byte[] bytes = new byte[21];
                bytes[0] = Defines.GET_EMPREGADO_PELO_CRACHA;
                _funcoes.CopiarStringParaByteArray(Cracha, 20, bytes, 1);


                string retorno = "";
                if (EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.LerEmpregado_PeloCracha) == false) { return false; }


                if (retorno != "") { PIS = retorno.Trim(); } else { PIS = ""; }


                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        [ComVisible(true)]
        [DispId(13)]
        public bool CadastrarBiometria(string IP, int Porta, int Senha, string PIS, string Biometria)
        {
            try
            {
                // Expects comma-separated decimal bytes. The input is trimmed, stray leading and
                // trailing commas are removed, then it is split, so "12,0,255," becomes {12, 0,
                // 255}. An empty string yields one empty item, which fails to parse.
                string[] arrayString = Biometria.Trim().TrimEnd(',').TrimStart(',').Split(',');
                byte[] arrayByte = new byte[arrayString.Length];
                // The parse loop wraps the first bad item's error in a new message. Unlike most
                // public methods, this overload does not return false for parse failures: the
                // outer catch rethrows them to the caller.
                try { for (int i = 0; i < arrayString.Length; i++) { arrayByte[i] = byte.Parse(arrayString[i]); } }
                catch (Exception e) { throw new Exception("Ocorreu um erro ao tentar converter os dados da biometria. Erro=" + e.Message); }


                return CadastrarBiometriaInterno(IP, Porta, Senha, PIS, arrayByte);
            }
            catch { throw; }
        }

        /// <summary>
        /// Sends the delete-biometrics command with the PIS in 6 BCD bytes, the same layout as
        /// ExcluirEmpregado.
        /// </summary>
        [ComVisible(true)]
        [DispId(14)]
        public bool ExcluirBiometriasEmpregado(string IP, int Porta, int Senha, string PIS)
        {
            long pis = 0;
            byte[] bytes, bytes2;
            string retorno;
            try
            {
                pis = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(PIS), out pis); if (pis == 0) { throw new Exception("O campo 'PIS' não pode ser 0 (zero)!"); }


                bytes = new byte[7];
                bytes[0] = Defines.SEND_EXC_BIO_EMPREGADO;
                bytes2 = new byte[1];
                _funcoes.ConverterInt64ParaBCD(pis, ref bytes2, 12);
                Array.Copy(bytes2, 0, bytes, 1, 6);


                retorno = "";
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Reads up to 10 templates for one PIS into Lista. Quantidade receives the number found,
        /// and bytes inside a template are joined with SeparadorByte.
        /// </summary>
        [DispId(15)]
        [ComVisible(true)]
        public bool LerBiometriasEmpregado(string IP, int Porta, int Senha, string PIS, ref int Quantidade, ref string Lista, string SeparadorByte, string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                DataTable Tabela = null;
                byte[][] Biometrias = new byte[0][];
                return LerBiometriasEmpregado(IP, Porta, Senha, eTipoListaDados.Lista, PIS, ref Tabela, ref Lista, ref Quantidade, ref Biometrias, SeparadorCampo, SeparadorRegistro, SeparadorByte);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// A single command byte with no arguments.
        /// </summary>
        [DispId(16)]
        [ComVisible(true)]
        public bool ExcluirTodasBiometrias(string IP, int Porta, int Senha)
        {
            try
            {
                byte[] bytes = new byte[1];
                bytes[0] = Defines.SEND_EXC_TODAS_BIO;
                string retorno = "";
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Reads every employee's templates into a file. The sink is chosen by
        /// eTipoListaDados.Arquivo, so the DataTable created here does not affect where records go.
        /// </summary>
        [DispId(17)]
        [ComVisible(true)]
        public bool LerBiometrias(string IP, int Porta, int Senha, string Arquivo, bool AdicionarCabecalho)
        {
            try
            {
                DataTable Tabela = null;
                string Lista = null;
                int Quantidade = 0;
                string[] ListaPIS = new string[0];
                byte[][] Biometrias = new byte[0][];


                Tabela = new DataTable();


                return LerBiometrias(IP, Porta, Senha, eTipoListaDados.Arquivo, Arquivo, AdicionarCabecalho, ref Tabela, ref Lista, ref Quantidade, ref ListaPIS, ref Biometrias, "", "", "");
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Same full read as the file form, but joined into Lista. Quantidade returns the total
        /// template count over all employees.
        /// </summary>
        [ComVisible(true)]
        [DispId(18)]
        public bool LerBiometrias_ViaLista(string IP, int Porta, int Senha, ref int Quantidade, ref string Lista, string SeparadorByte, string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                DataTable Tabela = null;
                string[] ListaPIS = new string[0];
                byte[][] Biometrias = new byte[0][];


                Tabela = new DataTable();


                return LerBiometrias(IP, Porta, Senha, eTipoListaDados.Lista, "", false, ref Tabela, ref Lista, ref Quantidade, ref ListaPIS, ref Biometrias, SeparadorCampo, SeparadorRegistro, SeparadorByte);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        #endregion

        #region EXTRA INTERFACE

        /// <summary>
        /// The .NET-only overloads below are hidden from COM. Each replaces Tabela with a new
        /// DataTable, so the caller's table object is not reused, and a non-null Tabela is what
        /// selects the table sink.
        /// </summary>
        [ComVisible(false)]
        public bool LerAFD(string IP, int Porta, int Senha, string DataInicial, string DataFinal, ref DataTable Tabela, int NSR)
        {
            try
            {
                string Lista = null;
                string ArquivoAFD = null;


                Tabela = new DataTable();


                return LerAFD(IP, Porta, Senha, DataInicial, DataFinal, ArquivoAFD, ref Tabela, NSR, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// A fresh DataTable selects cTabEmpregados. LerBiometrias also uses this overload to get
        /// the PIS list it walks.
        /// </summary>
        [ComVisible(false)]
        public bool LerEmpregados(string IP, int Porta, int Senha, ref DataTable Tabela)
        {
            try
            {
                string Lista = null;


                Tabela = new DataTable();


                return LerEmpregados(IP, Porta, Senha, false, null, ref Tabela, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }

        }

        /// <summary>
        /// A new table selects cTabConfiguracoes. No separators are needed.
        /// </summary>
        [ComVisible(false)]
        public bool LerConfiguracoes(string IP, int Porta, int Senha, ref DataTable Tabela)
        {
            try
            {
                string Lista = null;


                Tabela = new DataTable();


                return LerConfiguracoes(IP, Porta, Senha, null, false, ref Tabela, ref Lista, null, null);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// The sink is chosen explicitly through eTipoListaDados.DataTable. The empty separators
        /// are passed on unchanged.
        /// </summary>
        [ComVisible(false)]
        public bool LerBiometrias(string IP, int Porta, int Senha, ref DataTable Tabela)
        {
            try
            {
                string Lista = null;
                int Quantidade = 0;
                string[] ListaPIS = new string[0];
                byte[][] Biometrias = new byte[0][];


                Tabela = new DataTable();


                return LerBiometrias(IP, Porta, Senha, eTipoListaDados.DataTable, "", false, ref Tabela, ref Lista, ref Quantidade, ref ListaPIS, ref Biometrias, "", "", "");
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Tabela is passed on as the caller gave it and not replaced. The DataTable sink comes
        /// from the Tipo argument.
        /// </summary>
        [ComVisible(false)]
        public bool LerBiometriasEmpregado(string IP, int Porta, int Senha, string PIS, ref DataTable Tabela)
        {
            try
            {
                int Quantidade = 0;
                string Lista = null;
                byte[][] Biometrias = new byte[0][];


                return LerBiometriasEmpregado(IP, Porta, Senha, eTipoListaDados.DataTable, PIS, ref Tabela, ref Lista, ref Quantidade, ref Biometrias, "", "", "");
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Sends raw template bytes with no text parsing. Validation and packing happen in
        /// CadastrarBiometriaInterno.
        /// </summary>
        [ComVisible(false)]
        public bool CadastrarBiometria(string IP, int Porta, int Senha, string PIS, byte[] Biometria)
        {
            try { return CadastrarBiometriaInterno(IP, Porta, Senha, PIS, Biometria); }
            catch { throw; }
        }

        /// <summary>
        /// Returns the templates as a jagged array. LerBiometrias calls this once per employee with
        /// a 10-slot array.
        /// </summary>
        [ComVisible(false)]
        public bool LerBiometriasEmpregado(string IP, int Porta, int Senha, string PIS, ref int Quantidade, ref byte[][] Biometrias)
        {
            try
            {
                string Lista = null;
                DataTable Tabela = null;


                return LerBiometriasEmpregado(IP, Porta, Senha, eTipoListaDados.ByteArray, PIS, ref Tabela, ref Lista, ref Quantidade, ref Biometrias, "", "", "");
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// ArrayPIS and ArrayBiometria are filled by the ByteArray sink's Fechar.
        /// </summary>
        [ComVisible(false)]
        public bool LerBiometrias(string IP, int Porta, int Senha, ref int Quantidade, ref string[] ArrayPIS, ref byte[][] ArrayBiometria)
        {
            try
            {
                DataTable Tabela = null;
                string Lista = "";


                Tabela = new DataTable();


                return LerBiometrias(IP, Porta, Senha, eTipoListaDados.ByteArray, "", false, ref Tabela, ref Lista, ref Quantidade, ref ArrayPIS, ref ArrayBiometria, "", "", "");
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }
        #endregion

        #region MÉTODOS INTERNOS

        #region AFD
        /// <summary>
        /// DataInicial and DataFinal must start with yyyyMMdd. Each part is checked on its own
        /// range, then as a real calendar date. The header configuration is read before the sink is
        /// opened, and records are then fetched one by one by NSR until the device signals the end.
        /// </summary>
        private bool LerAFD(string IP, int Porta, int Senha, string DataInicial, string DataFinal, string ArquivoAFD, ref DataTable Tabela, int NSR, ref string Lista, string SeparadorCampo, string SeparadorRegistro)
        {
            cAFD Instancia_AFD = null;
            try
            {
                short InicialAno = 0, FinalAno = 0;
                byte InicialMes = 0, InicialDia = 0;
                byte FinalMes = 0, FinalDia = 0;
                // A string shorter than 8 characters makes Substring throw, which the catch below
                // turns into a false return. The range checks return false with a field-specific
                // message.
                if (VerificarCampoInt16("Ano Inicial", DataInicial.Substring(0, 4), 2010, 2099, ref InicialAno) == false) { return false; }
                if (VerificarCampoByte("Mês Inicial", DataInicial.Substring(4, 2), 1, 12, ref InicialMes) == false) { return false; }
                if (VerificarCampoByte("Dia Inicial", DataInicial.Substring(6, 2), 1, 31, ref InicialDia) == false) { return false; }
                if (VerificarCampoInt16("Ano Final", DataFinal.Substring(0, 4), 2010, 2099, ref FinalAno) == false) { return false; }
                if (VerificarCampoByte("Mês Final", DataFinal.Substring(4, 2), 1, 12, ref FinalMes) == false) { return false; }
                if (VerificarCampoByte("Dia Final", DataFinal.Substring(6, 2), 1, 31, ref FinalDia) == false) { return false; }


                StringBuilder sbInicial = new StringBuilder();
                sbInicial.Append(InicialDia);
                sbInicial.Append("/");
                sbInicial.Append(InicialMes);
                sbInicial.Append("/");
                sbInicial.Append(InicialAno);
                // Separate range checks still let impossible days through, such as day 31 in a
                // 30-day month. Building a DateTime rejects them, and the d/M/yyyy text only
                // serves the error message.
                try { new DateTime(InicialAno, InicialMes, InicialDia); }
                catch (Exception) { ErrorException = new Exception(string.Format("Formato de data inicial inválido=[{0}]", sbInicial.ToString())); return false; }

                StringBuilder sbFinal = new StringBuilder();
                sbFinal.Append(FinalDia);
                sbFinal.Append("/");
                sbFinal.Append(FinalMes);
                sbFinal.Append("/");
                sbFinal.Append(FinalAno);
                try { new DateTime(FinalAno, FinalMes, FinalDia); }
                catch (Exception) { ErrorException = new Exception(string.Format("Formato de data final inválido=[{0}]", sbFinal.ToString())); return false; }


                //configurações
                string Configuracoes = "";
                // The header string from the device is passed to the sink's Abrir. If it cannot be
                // read, the method stops before any sink is opened.
                if (LerConfiguracao(IP, Porta, Senha, ConfigCabecalho, ref Configuracoes) == false) { return false; }


                // The first non-null argument wins: file name, then table, then list with
                // separators.
                if (ArquivoAFD != null) { Instancia_AFD = new cArqAFD(ArquivoAFD); }
                else if (Tabela != null) { Instancia_AFD = new cTabAFD(); }
                else { Instancia_AFD = new cListaAFD(SeparadorCampo, SeparadorRegistro); }
                Instancia_AFD.Abrir(Configuracoes, DataInicial, DataFinal);


                // A negative NSR is treated as 0. The request always names the next record after
                // the one the caller already has, so NSR 0 asks for record 1 and NSR 57 asks for
                // 58.
                if (NSR < 0) { NSR = 0; }
                NSR++;


                // 13-byte request: command; NSR in bytes 1–4; start year in bytes 5–6, month, day;
                // end year in bytes 9–10, month, day. Integers use host order through
                // BitConverter, so on a little-endian host year 2010 (0x07DA) is sent as DA, 07.
                byte[] bytes = new byte[13];
                bytes[0] = Defines.GET_AFD;
                Array.Copy(BitConverter.GetBytes(NSR), 0, bytes, 1, 4);
                bytes[5] = BitConverter.GetBytes(InicialAno)[0];
                bytes[6] = BitConverter.GetBytes(InicialAno)[1];
                bytes[7] = InicialMes;
                bytes[8] = InicialDia;
                bytes[9] = BitConverter.GetBytes(FinalAno)[0];
                bytes[10] = BitConverter.GetBytes(FinalAno)[1];
                bytes[11] = FinalMes;
                bytes[12] = FinalDia;


                string Registro = "";
                byte TipoRegistro = 0;

                // The loop ends when the parser leaves Registro empty, which happens when the
                // device returns NSR 0, or when the NSR read back from the record text is 0.
                do
                {
                    Registro = "";
                    if (EnviarDadosSYNC(IP, Porta, Senha, bytes, ref Registro, eSentidoDados.LerAFD) == false)
                    {
                        // The sink is closed even when a request fails partway, so records already
                        // written are still handed back through Tabela or Lista.
                        Instancia_AFD.Fechar(ref Tabela, ref Lista); return false;
                    }
                    if (Registro != "")
                    {
                        // The record type is the single character right after the 9-digit NSR
                        // prefix that TratarRespostaLerAFD writes.
                        TipoRegistro = Byte.Parse(Registro.Substring(9, 1));
                        Instancia_AFD.GravarRegistro(TipoRegistro, Registro);
                        // The next request asks for the returned NSR plus one, so the device may
                        // skip gaps in numbering.
                        Int32.TryParse(Registro.Substring(0, 9), out NSR);
                        if (NSR == 0) { Registro = ""; }
                        else
                        {
                            NSR++;
                            Array.Copy(BitConverter.GetBytes(NSR), 0, bytes, 1, 4);
                        }
                    }
                } while (Registro != "");

                Instancia_AFD.Fechar(ref Tabela, ref Lista);


                return true;
            }
            catch (Exception e)
            {
                ErrorException = e;
                _log.Adicionar(ErrorException.Message);
                // Instancia_AFD is null when the failure happens before the sink is chosen. Only
                // an opened sink is closed.
                if (Instancia_AFD != null) { Instancia_AFD.Fechar(ref Tabela, ref Lista); }
                return false;
            }
        }

        /// <summary>
        /// Reply layout: command, status, NSR in bytes 2–5, type at 6, year in bytes 7–8, month,
        /// day, hour, minute at 12, then fields that depend on the type. The result starts with a
        /// 9-digit NSR, the type, ddMMyyyy and HHmm. For example, NSR 42 starts "000000042".
        /// </summary>
        private bool TratarRespostaLerAFD(byte[] Pacote, ref string Valor)
        {
            try
            {
                int NSR = BitConverter.ToInt32(Pacote, 2);
                // NSR 0 means there are no more records. Valor is left untouched, which is how the
                // caller's loop detects the end.
                if (NSR == 0) { return true; }


                byte Tipo = Pacote[6];
                Int16 DataAno = BitConverter.ToInt16(Pacote, 7);
                byte DataMes = Pacote[9];
                byte DataDia = Pacote[10];
                byte HoraHoras = Pacote[11];
                byte HoraMinutos = Pacote[12];


                StringBuilder sb = new StringBuilder();
                sb.Append(NSR.ToString().PadLeft(9, '0'));
                sb.Append(Tipo.ToString());
                sb.Append(DataDia.ToString().PadLeft(2, '0'));
                sb.Append(DataMes.ToString().PadLeft(2, '0'));
                sb.Append(DataAno.ToString().PadLeft(4, '0'));
                sb.Append(HoraHoras.ToString().PadLeft(2, '0'));
                sb.Append(HoraMinutos.ToString().PadLeft(2, '0'));


                switch (Tipo)
                {
                    // Employer record: document type, 14-digit document, 12-digit CEI, then name
                    // and Local padded with spaces to 150 and 100 characters, so each record has a
                    // fixed width.
                    case Defines.TIPO_ALT_EMPREGADOR:
                        byte TipoDocumento = Pacote[13];
                        Int64 Documento = 0; _funcoes.ConverterBCDParaInt64(Pacote, 14, 7, ref Documento);
                        Int64 CEI = 0; _funcoes.ConverterBCDParaInt64(Pacote, 21, 6, ref CEI);
                        string nEmpregador = _funcoes.CopiarByteArrayParaString(Pacote, 27, 150);
                        string Local = _funcoes.CopiarByteArrayParaString(Pacote, 177, 100);
                        sb.Append(TipoDocumento);
                        sb.Append(Documento.ToString().PadLeft(14, '0'));
                        sb.Append(CEI.ToString().PadLeft(12, '0'));
                        sb.Append(nEmpregador.PadRight(150, ' '));
                        sb.Append(Local.PadRight(100, ' '));
                        break;
                    // Punch record: only the PIS, decoded from 6 BCD bytes into 12 zero-padded
                    // digits.
                    case Defines.TIPO_MARCACAO_PONTO:
                        long PIS = 0; _funcoes.ConverterBCDParaInt64(Pacote, 13, 6, ref PIS);
                        sb.Append(PIS.ToString().PadLeft(12, '0'));
                        break;
                    // Clock-adjust record: the previous date and time in the same ddMMyyyyHHmm
                    // shape as the record's own timestamp.
                    case Defines.TIPO_AJUSTE_DATA_HORA:
                        Int16 AnoAnterior = BitConverter.ToInt16(Pacote, 13);
                        byte MesAnterior = Pacote[15];
                        byte DiaAnterior = Pacote[16];
                        byte HoraAnterior = Pacote[17];
                        byte MinutoAnterior = Pacote[18];
                        sb.Append(DiaAnterior.ToString().PadLeft(2, '0'));
                        sb.Append(MesAnterior.ToString().PadLeft(2, '0'));
                        sb.Append(AnoAnterior.ToString().PadLeft(4, '0'));
                        sb.Append(HoraAnterior.ToString().PadLeft(2, '0'));
                        sb.Append(MinutoAnterior.ToString().PadLeft(2, '0'));
                        break;
                    // Employee-change record: one operation character taken straight from the
                    // byte, the PIS in 12 digits and the name padded to 52.
                    case Defines.TIPO_ALT_EMPREGADO:
                        char Operacao = (char)Pacote[13];
                        long PISEmpregado = 0;
                        _funcoes.ConverterBCDParaInt64(Pacote, 14, 6, ref PISEmpregado);
                        string Nome = _funcoes.CopiarByteArrayParaString(Pacote, 20, 52);
                        sb.Append(Operacao);
                        sb.Append(PISEmpregado.ToString().PadLeft(12, '0'));
                        sb.Append(Nome.PadRight(52, ' '));
                        break;
                    // An unknown type is logged and returns false. The AFD loop then closes the
                    // sink and ends with false.
                    default:
                        _log.Adicionar(string.Format("Código de retorno inválido.[{0}]", Tipo.ToString()));
                        return false;
                }

                Valor = sb.ToString();

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }
        #endregion

        #region TABELA DE EMPREGADOS
        /// <summary>
        /// Walks the employee list by NSR. The first request carries 0. Each later request carries
        /// the NSR of the last record received, not NSR+1 as in the AFD read, and the loop stops
        /// when the reply's NSR is 0.
        /// </summary>
        private bool LerEmpregados(string IP, int Porta, int Senha, bool AdicionarCabecalho, string Arquivo, ref DataTable Tabela, ref string Lista, string SeparadorCampo, string SeparadorRegistro)
        {
            cCadEmpregados Instancia_CadEmpregados = null;
            try
            {
                int NSR = 0;


                if (Arquivo != null) { Instancia_CadEmpregados = new cArqEmpregados(Arquivo); }
                else if (Tabela != null) { Instancia_CadEmpregados = new cTabEmpregados(); }
                else { Instancia_CadEmpregados = new cListaEmpregados(SeparadorCampo, SeparadorRegistro); }
                Instancia_CadEmpregados.Abrir(AdicionarCabecalho);


                // 5-byte request: command plus NSR in host byte order.
                byte[] bytes = new byte[5];
                bytes[0] = Defines.GET_EMPREGADO;
                Array.Copy(BitConverter.GetBytes(NSR), 0, bytes, 1, 4);


                string Registro = "";

                do
                {
                    Registro = "";
                    if (EnviarDadosSYNC(IP, Porta, Senha, bytes, ref Registro, eSentidoDados.LerEmpregados) == false)
                    {
                        Instancia_CadEmpregados.Fechar(ref Tabela, ref Lista); return false;
                    }
                    if (Registro != "")
                    {
                        // Substring(7) drops the 6-digit NSR and its semicolon, so the sink gets
                        // "PIS;Nome;Cracha;flag".
                        Instancia_CadEmpregados.GravarRegistro(Registro.Substring(7));
                        // Substring(0, 6) reads back the same NSR the parser padded, and it
                        // becomes the cursor for the next request.
                        Int32.TryParse(Registro.Substring(0, 6), out NSR);
                        if (NSR == 0) { Registro = ""; }
                        else { Array.Copy(BitConverter.GetBytes(NSR), 0, bytes, 1, 4); }
                    }
                } while (Registro != "");

                Instancia_CadEmpregados.Fechar(ref Tabela, ref Lista);

                return true;
            }
            catch (Exception e)
            {
                ErrorException = e;
                _log.Adicionar(ErrorException.Message);
                if (Instancia_CadEmpregados != null) { Instancia_CadEmpregados.Fechar(ref Tabela, ref Lista); }
                return false;
            }
        }

        /// <summary>
        /// Reply layout: NSR in bytes 2–5, PIS as 6 BCD bytes at 6, Nome in bytes 12–63, Cracha in
        /// bytes 64–83, biometrics flag at 84. The output is NSR padded to 6, PIS padded to 12,
        /// Nome, Cracha and the flag, separated by semicolons.
        /// </summary>
        private bool TratarRespostaLerEmpregados(byte[] Pacote, ref string Valor)
        {
            try
            {
                int NSR = BitConverter.ToInt32(Pacote, 2);
                if (NSR == 0) { return true; }


                StringBuilder sb = new StringBuilder();
                sb.Append(NSR.ToString().PadLeft(6, '0')); sb.Append(";");
                long PIS = 0; _funcoes.ConverterBCDParaInt64(Pacote, 6, 6, ref PIS); sb.Append(PIS.ToString().PadLeft(12, '0')); sb.Append(";");
                StringBuilder sbName = new StringBuilder();
                // Text fields end at the first zero byte or at the end of their slot. Each byte
                // becomes a char directly, with no encoding conversion.
                for (int i = 12; i < 64; i++) { if (Pacote[i] == 0) { break; } sbName.Append((char)Pacote[i]); } sb.Append(sbName.ToString()); sb.Append(";");
                StringBuilder sbCard = new StringBuilder();
                for (int i = 64; i < 84; i++) { if (Pacote[i] == 0) { break; } sbCard.Append((char)Pacote[i]); } sb.Append(sbCard.ToString()); sb.Append(";");
                sb.Append(Pacote[84]);


                Valor = sb.ToString();

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// The status check lets RET_NAO_OK through for this command, so "not found" reaches here
        /// and returns true with Valor unchanged.
        /// </summary>
        private bool TratarRespostaLerEmpregado_PeloCracha(byte[] Pacote, ref string Valor)
        {
            try
            {
                if (Pacote[1] == Defines.RET_NAO_OK) { return true; }

                long PIS = 0;
                _funcoes.ConverterBCDParaInt64(Pacote, 2, 6, ref PIS);
                // A PIS of zero is also treated as "no employee" rather than being formatted as
                // twelve zeros.
                if (PIS == 0) { return true; }
                Valor = PIS.ToString().PadLeft(12, '0');

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }
        #endregion

        #region TABELA DE CONFIGURACOES
        /// <summary>
        /// Reads every configuration parameter into one sink. A paper-status read with extra
        /// retries comes first. Its failure aborts the whole call, but a failure on any later
        /// parameter only leaves that parameter out, and that error can stay in ErrorException even
        /// when the call returns true.
        /// </summary>
        private bool LerConfiguracoes(string IP, int Porta, int Senha, string Arquivo, bool AdicionarCabecalho, ref DataTable Tabela, ref string Lista, string SeparadorCampo, string SeparadorRegistro)
        {
            int TimeoutIntervaloAnterior = TimeoutIntervalo;
            int TimeoutQtdTentativasAnterior = this.TimeoutQtdTentativas;
            cConfiguracoes Instancia_Configuracoes = null;
            try
            {
                if (Arquivo != null) { Instancia_Configuracoes = new cArqConfiguracoes(Arquivo); }
                else if (Tabela != null) { Instancia_Configuracoes = new cTabConfiguracoes(); }
                else { Instancia_Configuracoes = new cListaConfiguracoes(SeparadorCampo, SeparadorRegistro); }
                Instancia_Configuracoes.Abrir(AdicionarCabecalho);

                string Valor = "";

                // The first read uses a shorter interval and eight attempts. Its result decides
                // whether the device is reachable at all.
                TimeoutIntervalo = 1000;
                this.TimeoutQtdTentativas = 8;

                if (LerConfiguracao(IP, Porta, Senha, eParamGetConfig.StatusPapel, ref Valor) == false)
                { throw this.ErrorException; }

                // After that, each parameter gets a single attempt, so unanswered ones are skipped
                // quickly.
                TimeoutIntervalo = 2000;
                this.TimeoutQtdTentativas = 1;

                foreach (var p in Enum.GetValues(typeof(eParamGetConfig)))
                {
                    // TipoIdentificacao is skipped because FormatarDadosLerConfiguracao refuses
                    // code 105 when the assembly is named REPGALRENIX, and that refusal would
                    // otherwise end every bulk read with an error entry.
                    if ((eParamGetConfig)p != eParamGetConfig.TipoIdentificacao)
                    { if (LerConfiguracao(IP, Porta, Senha, (eParamGetConfig)p, ref Valor)) { Instancia_Configuracoes.GravarRegistro(string.Format("{0};{1}", ((eParamGetConfig)p).ToString(), _funcoes.TirarEspacos(Valor))); } }
                }
                // The caller's timeout settings are restored on both paths, because the properties
                // are shared with every later call.
                TimeoutIntervalo = TimeoutIntervaloAnterior;
                this.TimeoutQtdTentativas = TimeoutQtdTentativasAnterior;


                Instancia_Configuracoes.Fechar(ref Tabela, ref Lista);


                return true;
            }
            catch (Exception e)
            {
                ErrorException = e;
                _log.Adicionar(ErrorException.Message);
                if (Instancia_Configuracoes != null) { Instancia_Configuracoes.Fechar(ref Tabela, ref Lista); }
                TimeoutIntervalo = TimeoutIntervaloAnterior;
                this.TimeoutQtdTentativas = TimeoutQtdTentativasAnterior;
                return false;
            }
        }
        #endregion

        #region CONFIGURACAO
        /// <summary>
        /// Sends the parameter code as a one-byte request. The reply is formatted by
        /// TratarRespostaDeLeitura. This overload takes a raw byte, so header and version codes
        /// that are not in eParamGetConfig can also be read.
        /// </summary>
        private bool LerConfiguracao(string IP, int Porta, int Senha, byte Parametro, ref string Valor)
        {
            try
            {
                byte[] array = new byte[1];


                if (FormatarDadosLerConfiguracao(Parametro, ref array) == false) { return false; }


                return EnviarDadosSYNC(IP, Porta, Senha, array, ref Valor, eSentidoDados.Recebendo);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(e.Message); return false; }
        }

        /// <summary>
        /// Chooses the formatter from byte 0 of the reply, which is the parameter code sent back by
        /// the device. Every formatter reads its value starting at byte 2, after command and
        /// status.
        /// </summary>
        private bool TratarRespostaDeLeitura(byte[] Pacote, ref string Valor)
        {
            try
            {
                byte Comando = Pacote[0]; eParamGetConfig Resposta;


                // Casting a byte to an enum never throws, so an unknown code reaches the default
                // case instead of this handler.
                try { Resposta = (eParamGetConfig)Comando; }
                catch { ErrorException = new Exception(string.Format("Tipo de resposta não reconhecida. Comando=[{0}]", Comando)); return false; }


                switch (Resposta)
                {
                    case eParamGetConfig.EnderecoIP:
                    case eParamGetConfig.MascaraRede:
                    case eParamGetConfig.Roteador:
                        return FormatarDadosLerTipoIP(Pacote, ref Valor);
                    case eParamGetConfig.PortaUDP:
                    case eParamGetConfig.NumeroModelo:
                    case eParamGetConfig.NumeroFabricante:
                        return FormatarDadosLerTipoUInt16(Pacote, ref Valor);
                    case eParamGetConfig.TipoIdentificacao:
                    case eParamGetConfig.TipoBiometria:
                    case eParamGetConfig.TipoLeitor:
                    case eParamGetConfig.TipoDocumento:
                    case eParamGetConfig.StatusPapel:
                    case eParamGetConfig.ModeloBiometrico:
                        return FormatarDadosLerTipoByte(Pacote, ref Valor);
                    case eParamGetConfig.InicioHorarioVerao:
                    case eParamGetConfig.FimHorarioVerao:
                    case eParamGetConfig.HorarioAtual:
                    case eParamGetConfig.InicioOperacao:
                    case eParamGetConfig.UltimoRegistro:
                        return FormatarDadosLerTipoDataHora(Pacote, ref Valor);
                    case eParamGetConfig.Empregador:
                    case eParamGetConfig.Local:
                    case eParamGetConfig.VersaoBiometrico:
                        return FormatarDadosLerTipoString(Pacote, ref Valor);
                    case eParamGetConfig.MacAddress:
                        return FormatarDadosLerTipoMacAddress(Pacote, ref Valor);
                    case eParamGetConfig.Documento:
                        return FormatarDadosLerTipoBCD(Pacote, 7, ref Valor);
                    case eParamGetConfig.CEI:
                        return FormatarDadosLerTipoBCD(Pacote, 6, ref Valor);
                    case eParamGetConfig.NumeroSerie:
                    case eParamGetConfig.QtdeEmpregados:
                    case eParamGetConfig.QtdeLancamentos:
                    case eParamGetConfig.NsrAtual:
                    case eParamGetConfig.RegistrosLivres:
                    case eParamGetConfig.QtdeBiometrias:
                    case eParamGetConfig.BiometriasLivres:
                    case eParamGetConfig.NumeroSerieBiometrico:
                        return FormatarDadosLerTipoUInt32(Pacote, ref Valor);
                    case eParamGetConfig.TamanhoMRP:
                    case eParamGetConfig.EspacoLivre:
                        return FormatarDadosLerTipoTamanho(Pacote, ref Valor);
                    case eParamGetConfig.NumeroSerieCompleto:
                        return FormatarDadosLerTipoNumeroSerieCompleto(Pacote, ref Valor);
                    // Lets the header and version codes, which are not eParamGetConfig members,
                    // still reach their formatters.
                    case (eParamGetConfig)ConfigCabecalho:
                        return FormatarDadosLerTipoCabecalho(Pacote, ref Valor);
                    case (eParamGetConfig)ConfigVersaoRevisao:
                        return FormatarDadosLerTipoVersaoRevisao(Pacote, ref Valor);
                    // Unknown or unhandled codes count as success without setting Valor, so the
                    // caller keeps whatever it passed in.
                    default:
                        return true;
                }
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        private bool FormatarDadosLerConfiguracao(byte Parametro, ref byte[] Dados)
        {
            try
            {
                // Code 105 is refused only when the running assembly is named REPGALRENIX. Any other
                // assembly name may still read it.
                if (Parametro == Defines.GET_ID_TYPE && Assembly.GetExecutingAssembly().GetName().Name.ToUpper().Equals("REPGALRENIX")) { ErrorException = new Exception("O parâmetro [TipoIdentificacao] não deve mais ser utilizado!"); return false; }


                // A read request is the parameter code alone. All other checking happens on the
                // reply.
                Dados = new byte[1];
                Dados[0] = Parametro;
            }
            catch (Exception) { ErrorException = new Exception(string.Format("Parâmetro inválido. Parâmetro=[{0}]", Parametro.ToString())); return false; }
            return true;
        }

        /// <summary>
        /// Four bytes at offset 2 in dotted form. The same formatter serves IP, mask and gateway.
        /// </summary>
        private bool FormatarDadosLerTipoIP(byte[] Dados, ref string Valor)
        {
            try { Valor = string.Format("{0}.{1}.{2}.{3}", Dados[2], Dados[3], Dados[4], Dados[5]); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Six bytes at offset 2, each as two upper-case hex digits, joined by hyphens, so 0x0A
        /// shows as "0A".
        /// </summary>
        private bool FormatarDadosLerTipoMacAddress(byte[] Dados, ref string Valor)
        {
            try { Valor = string.Format("{0}-{1}-{2}-{3}-{4}-{5}", Dados[2].ToString("X2"), Dados[3].ToString("X2"), Dados[4].ToString("X2"), Dados[5].ToString("X2"), Dados[6].ToString("X2"), Dados[7].ToString("X2")); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Unsigned 16-bit value in host byte order, written in decimal without padding.
        /// </summary>
        private bool FormatarDadosLerTipoUInt16(byte[] Dados, ref string Valor)
        {
            try { Valor = BitConverter.ToUInt16(Dados, 2).ToString(); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Builds a 17-digit serial from two 16-bit parts padded to 5 digits and a 32-bit part
        /// padded to 7. Parts 12, 3 and 456 give "00012" + "00003" + "0000456".
        /// </summary>
        private bool FormatarDadosLerTipoNumeroSerieCompleto(byte[] Dados, ref string Valor)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(BitConverter.ToUInt16(Dados, 2).ToString().PadLeft(5, '0'));
                sb.Append(BitConverter.ToUInt16(Dados, 4).ToString().PadLeft(5, '0'));
                sb.Append(BitConverter.ToUInt32(Dados, 6).ToString().PadLeft(7, '0'));
                Valor = sb.ToString();
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Header layout: document type at 2, document as 7 BCD bytes at 3, CEI as 6 BCD bytes at
        /// 10, name in bytes 16–165, then the same 5+5+7 digit serial as NumeroSerieCompleto from
        /// byte 166. With a one-digit type the string is 194 characters and passes straight to the
        /// AFD sink's Abrir.
        /// </summary>
        private bool FormatarDadosLerTipoCabecalho(byte[] Dados, ref string Valor)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                sb.Append(Dados[2].ToString());
                long Documento = 0; long CEI = 0;
                _funcoes.ConverterBCDParaInt64(Dados, 3, 7, ref Documento); sb.Append(Documento.ToString().PadLeft(14, '0'));
                _funcoes.ConverterBCDParaInt64(Dados, 10, 6, ref CEI); sb.Append(CEI.ToString().PadLeft(12, '0'));
                StringBuilder sbName = new StringBuilder();
                for (int i = 16; i < 166; i++) { if (Dados[i] == 0) { break; } sbName.Append((char)Dados[i]); } sb.Append(sbName.ToString().PadRight(150, ' '));
                sb.Append(BitConverter.ToUInt16(Dados, 166).ToString().PadLeft(5, '0'));
                sb.Append(BitConverter.ToUInt16(Dados, 168).ToString().PadLeft(5, '0'));
                sb.Append(BitConverter.ToUInt32(Dados, 170).ToString().PadLeft(7, '0'));
                Valor = sb.ToString();
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Unsigned 32-bit value from offset 2, in decimal. Counters and serial numbers share this
        /// formatter.
        /// </summary>
        private bool FormatarDadosLerTipoUInt32(byte[] Dados, ref string Valor)
        {
            try { Valor = BitConverter.ToUInt32(Dados, 2).ToString(); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Converts a kilobyte count into whole megabytes, rounding down. Any non-zero amount below
        /// 1024 is shown as 1 instead of 0: 500 gives 1, 3072 gives 3, and 0 stays 0.
        /// </summary>
        private bool FormatarDadosLerTipoTamanho(byte[] Dados, ref string Valor)
        {
            try
            {
                uint InKilobytes = BitConverter.ToUInt32(Dados, 2);
                uint InMegabytes = InKilobytes / 1024;
                if (InKilobytes > 0 && InMegabytes == 0) { InMegabytes = 1; }
                Valor = InMegabytes.ToString();
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Tamanho BCD bytes give Tamanho*2 digits, so the document (7 bytes) pads to 14 and the
        /// CEI (6 bytes) to 12.
        /// </summary>
        private bool FormatarDadosLerTipoBCD(byte[] Dados, byte Tamanho, ref string Valor)
        {
            try { long IntTemp = 0; _funcoes.ConverterBCDParaInt64(Dados, 2, Tamanho, ref IntTemp); Valor = IntTemp.ToString().PadLeft(Tamanho * 2, '0'); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Two bytes, each padded to 2 digits: version 3, revision 7 gives "0307".
        /// </summary>
        private bool FormatarDadosLerTipoVersaoRevisao(byte[] Dados, ref string Valor)
        {
            try { Valor = Dados[2].ToString().PadLeft(2, '0'); Valor += Dados[3].ToString().PadLeft(2, '0'); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// One byte at offset 2, in decimal.
        /// </summary>
        private bool FormatarDadosLerTipoByte(byte[] Dados, ref string Valor)
        {
            try { Valor = Dados[2].ToString(); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Produces yyyyMMddHHmmss from a host-order year at 2–3 and month, day, hour, minute and
        /// second at bytes 4–8. This is the same 14-character shape the write side expects.
        /// </summary>
        private bool FormatarDadosLerTipoDataHora(byte[] Dados, ref string Valor)
        {
            try { Valor = BitConverter.ToInt16(Dados, 2).ToString().PadLeft(4, '0') + Dados[4].ToString().PadLeft(2, '0') + Dados[5].ToString().PadLeft(2, '0') + Dados[6].ToString().PadLeft(2, '0') + Dados[7].ToString().PadLeft(2, '0') + Dados[8].ToString().PadLeft(2, '0'); return true; }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Reads from offset 2 until the first zero byte or the end of the packet. There is no
        /// fixed length.
        /// </summary>
        private bool FormatarDadosLerTipoString(byte[] Dados, ref string Valor)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                for (int i = 2; i < Dados.Length; i++) { if (Dados[i] == 0) { break; } sb.Append((char)Dados[i]); }
                Valor = sb.ToString();
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Dispatches on the set parameter. Each branch replaces Dados with a packet whose byte 0
        /// is the parameter code. A refused value returns false with ErrorException set by the
        /// branch.
        /// </summary>
        private bool FormatarDadosEnviarConfiguracao(eParamSetConfig Parametro, string Valor, ref byte[] Dados)
        {
            try
            {
                switch (Parametro)
                {
                    case eParamSetConfig.EnderecoIP:
                    case eParamSetConfig.MascaraRede:
                    case eParamSetConfig.Roteador:
                        if (FormatarDadosEnviarTipoIP(Valor, ref Dados, Parametro) == false) { return false; }
                        break;
                    case eParamSetConfig.PortaUDP:
                        if (FormatarDadosEnviarTipoUInt16(Valor, ref Dados, Parametro) == false) { return false; }
                        break;
                    case eParamSetConfig.Senha:
                        if (FormatarDadosEnviarTipoSenha(Valor, ref Dados, Parametro) == false) { return false; }
                        break;
                    case eParamSetConfig.InicioHorarioVerao:
                    case eParamSetConfig.FimHorarioVerao:
                    case eParamSetConfig.AjusteRelogio:
                        if (FormatarDadosEnviarTipoDataHora(Valor, ref Dados, Parametro) == false) { return false; }
                        break;
                    case eParamSetConfig.Reiniciar:
                        // Reboot is sent as the bare reboot command code, with no parameter code.
                        Dados = new byte[] { Defines.SEND_REBOOT };
                        break;
                    case eParamSetConfig.TipoIdentificacao:
                        // Writing TipoIdentificacao works only when the executing assembly is
                        // named FORREP in any letter case. Reading the same setting is refused
                        // only under the name REPGALRENIX.
                        if (Assembly.GetExecutingAssembly().GetName().Name.ToUpper().Equals("FORREP"))
                        { if (FormatarDadosEnviarTipoByte(Valor, ref Dados, Parametro) == false) { return false; } }
                        else { ErrorException = new Exception("O parâmetro [TipoIdentificacao] não deve mais ser utilizado!"); return false; }
                        break;
                    case eParamSetConfig.TextoDoDisplay:
                        if (FormatarDadosEnviarTipoString(Valor, ref Dados, Parametro, 20) == false) { return false; }
                        break;
                    case eParamSetConfig.TipoBiometria:
                        if (FormatarDadosEnviarTipoByte(Valor, ref Dados, Parametro) == false) { return false; }
                        break;
                    // Reached only by integers that are not members of eParamSetConfig.
                    default:
                        ErrorException = new Exception(string.Format("Parâmetro de configuração não reconhecido=[{0}]", Parametro.ToString()));
                        return false;
                }
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// 5-byte packet: code plus the four address bytes. IPv4Valido rejects any address that
        /// does not parse to exactly 4 bytes.
        /// </summary>
        private bool FormatarDadosEnviarTipoIP(string Valor, ref byte[] Dados, eParamSetConfig Tipo)
        {
            try
            {
                byte[] Bytes = new byte[1];
                if (IPv4Valido(Valor, ref Bytes) == false) { return false; }
                Dados = new byte[5];
                Dados[0] = (byte)Tipo;
                Array.Copy(Bytes, 0, Dados, 1, 4);
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// The password must parse as a non-negative Int32. It is never sent as typed: the packet
        /// carries a random byte and the 4-byte result of EmbaralharSenha applied to the password
        /// with that byte.
        /// </summary>
        private bool FormatarDadosEnviarTipoSenha(string Valor, ref byte[] Dados, eParamSetConfig Tipo)
        {
            try
            {
                int InValor = 0;
                if (VerificarCampoInt32(Tipo.ToString(), Valor, 0, Int32.MaxValue, ref InValor) == false) { return false; }

                Dados = new byte[6];
                Dados[0] = (byte)Tipo;
                // The random byte is derived from the current millisecond and sent at byte 1, next
                // to the scrambled value that was computed with it.
                Dados[1] = _funcoes.ByteRandomico(DateTime.Now.Millisecond);
                uint SenhaEmbaralhada = _funcoes.EmbaralharSenha(InValor, Dados[1]);
                Array.Copy(BitConverter.GetBytes(SenhaEmbaralhada), 0, Dados, 2, 4);

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Parsing already limits the value to 0–65535. Zero is refused only for the UDP port, and
        /// the two value bytes follow the code in host order.
        /// </summary>
        private bool FormatarDadosEnviarTipoUInt16(string Valor, ref byte[] Dados, eParamSetConfig Tipo)
        {
            try
            {
                UInt16 InValor = 0;
                if (VerificarCampoUInt16(Tipo.ToString(), Valor, 0, UInt16.MaxValue, ref InValor) == false) { return false; }
                if (Tipo == eParamSetConfig.PortaUDP && InValor == 0) { ErrorException = new Exception(string.Format("Porta UDP inválida=[{0}]", Valor)); return false; }

                Dados = new byte[3];
                Dados[0] = (byte)Tipo;
                Array.Copy(BitConverter.GetBytes(InValor), 0, Dados, 1, 2);

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// The range covers every byte value, so only text that does not parse as 0–255 is
        /// rejected.
        /// </summary>
        private bool FormatarDadosEnviarTipoByte(string Valor, ref byte[] Dados, eParamSetConfig Tipo)
        {
            try
            {
                byte InValor = 0;
                if (VerificarCampoByte(Tipo.ToString(), Valor, 0, byte.MaxValue, ref InValor) == false) { return false; }

                Dados = new byte[2];
                Dados[0] = (byte)Tipo;
                Dados[1] = InValor;

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Valor is right-padded with spaces to Tamanho before copying, so a shorter display text
        /// fully overwrites the 20-character field. A null Valor throws and is reported through the
        /// catch.
        /// </summary>
        private bool FormatarDadosEnviarTipoString(string Valor, ref byte[] Dados, eParamSetConfig Tipo, int Tamanho)
        {
            try
            {
                Dados = new byte[Tamanho + 1];
                Dados[0] = (byte)Tipo;
                _funcoes.CopiarStringParaByteArray(Valor.PadRight(Tamanho, ' '), Tamanho, Dados, 1);

                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Valor must be exactly 14 characters, yyyyMMddHHmmss. It is range-checked by field,
        /// checked as a real DateTime, then packed into 8 bytes: code, host-order year, month, day,
        /// hour, minute, second.
        /// </summary>
        private bool FormatarDadosEnviarTipoDataHora(string Valor, ref byte[] Dados, eParamSetConfig Tipo)
        {
            try
            {
                if (Valor.Length != 14) { ErrorException = new Exception(string.Format("Formato/tamanho de data inválido=[{0}]", Valor)); return false; }


                Int16 Ano = 0; byte Mes = 0, Dia = 0, Hora = 0, Minuto = 0, Segundo = 0;
                if (VerificarCampoInt16("Ano", Valor.Substring(0, 4), 2010, 2099, ref Ano) == false) { return false; }
                if (VerificarCampoByte("Mes", Valor.Substring(4, 2), 1, 12, ref Mes) == false) { return false; }
                if (VerificarCampoByte("Dia", Valor.Substring(6, 2), 1, 31, ref Dia) == false) { return false; }
                if (VerificarCampoByte("Hora", Valor.Substring(8, 2), 0, 23, ref Hora) == false) { return false; }
                if (VerificarCampoByte("Minuto", Valor.Substring(10, 2), 0, 59, ref Minuto) == false) { return false; }
                // For the daylight-saving start and end, the last two characters are never parsed
                // and the second is forced to 0. Only AjusteRelogio sends the seconds the caller
                // gave.
                if (Tipo == eParamSetConfig.InicioHorarioVerao || Tipo == eParamSetConfig.FimHorarioVerao) { Segundo = 0; }
                else { if (VerificarCampoByte("Segundo", Valor.Substring(12, 2), 0, 59, ref Segundo) == false) { return false; } }


                StringBuilder sb = new StringBuilder();
                sb.Append(Dia); sb.Append("/"); sb.Append(Mes); sb.Append("/"); sb.Append(Ano);
                sb.Append(" "); sb.Append(Hora); sb.Append(":"); sb.Append(Minuto); sb.Append(":"); sb.Append(Segundo);
                // Catches dates that pass the per-field ranges but do not exist, such as day 30 in
                // month 2.
                try { new DateTime(Ano, Mes, Dia, Hora, Minuto, Segundo); }
                catch (Exception) { ErrorException = new Exception(string.Format("Formato de data inválido=[{0}]", sb.ToString())); return false; }


                Dados = new byte[8];
                Dados[0] = (byte)Tipo;
                Array.Copy(BitConverter.GetBytes(Ano), 0, Dados, 1, 2);
                Dados[3] = Mes;
                Dados[4] = Dia;
                Dados[5] = Hora;
                Dados[6] = Minuto;
                Dados[7] = Segundo;


                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Parses with the default integer rules, then applies the inclusive range. Retorno is
        /// written only on success, and every failure leaves a message naming Campo in
        /// ErrorException.
        /// </summary>
        private bool VerificarCampoByte(string Campo, string Valor, byte Minimo, byte Maximo, ref byte Retorno)
        {
            byte B;
            if (byte.TryParse(Valor, out B) == false) { ErrorException = new Exception(string.Format("{0} inválido=[{1}]", Campo, Valor)); return false; }
            if (B < Minimo || B > Maximo)
            {
                ErrorException = new Exception(string.Format
                ("Valor para {0} inválido=[{1}]. Valores válidos entre {2} e {3}.", Campo, Valor, Minimo.ToString(), Maximo.ToString()));
                return false;
            }
            Retorno = B; return true;
        }

        /// <summary>
        /// Same pattern as VerificarCampoByte, for 16-bit years. Years in dates are limited to
        /// 2010–2099 by their callers.
        /// </summary>
        private bool VerificarCampoInt16(string Campo, string Valor, Int16 Minimo, Int16 Maximo, ref Int16 Retorno)
        {
            Int16 I;
            if (Int16.TryParse(Valor, out I) == false) { ErrorException = new Exception(string.Format("{0} inválido=[{1}]", Campo, Valor)); return false; }
            if (I < Minimo || I > Maximo)
            {
                ErrorException = new Exception(string.Format
                ("Valor para {0} inválido=[{1}]. Valores válidos entre {2} e {3}.", Campo, Valor, Minimo.ToString(), Maximo.ToString()));
                return false;
            }
            Retorno = I; return true;
        }

        /// <summary>
        /// Unsigned 16-bit variant. Negative text fails parsing before the range check is reached.
        /// </summary>
        private bool VerificarCampoUInt16(string Campo, string Valor, UInt16 Minimo, UInt16 Maximo, ref UInt16 Retorno)
        {
            UInt16 I;
            if (UInt16.TryParse(Valor, out I) == false) { ErrorException = new Exception(string.Format("{0} inválido=[{1}]", Campo, Valor)); return false; }
            if (I < Minimo || I > Maximo)
            {
                ErrorException = new Exception(string.Format
                ("Valor para {0} inválido=[{1}]. Valores válidos entre {2} e {3}.", Campo, Valor, Minimo.ToString(), Maximo.ToString()));
                return false;
            }
            Retorno = I; return true;
        }

        /// <summary>
        /// Signed 32-bit variant. The password caller passes 0 as the minimum, so negative values
        /// are refused by range.
        /// </summary>
        private bool VerificarCampoInt32(string Campo, string Valor, Int32 Minimo, Int32 Maximo, ref Int32 Retorno)
        {
            Int32 I;
            if (Int32.TryParse(Valor, out I) == false) { ErrorException = new Exception(string.Format("{0} inválido=[{1}]", Campo, Valor)); return false; }
            if (I < Minimo || I > Maximo)
            {
                ErrorException = new Exception(string.Format
                ("Valor para {0} inválido=[{1}]. Valores válidos entre {2} e {3}.", Campo, Valor, Minimo.ToString(), Maximo.ToString()));
                return false;
            }
            Retorno = I; return true;
        }
        #endregion

        #region BIOMETRIAS

        #region CADASTRAR BIOMETRIA
        /// <summary>
        /// Checks the PIS, then the template length, which must be between 1 byte and
        /// TAM_TEMPLATE_BIO. The 519-byte packet is command, 6 BCD bytes of PIS and a 512-byte
        /// template area; a shorter template leaves the rest of that area as zeros.
        /// </summary>
        private bool CadastrarBiometriaInterno(string IP, int Porta, int Senha, string PIS, byte[] Biometria)
        {
            long pis = 0;
            byte[] bytes, bytes2;
            string retorno;
            try
            {
                pis = 0; Int64.TryParse(_funcoes.TirarCaracteresEstranhos(PIS), out pis); if (pis == 0) { throw new Exception("O campo 'PIS' não pode ser 0 (zero)!"); }
                if (Biometria.Length == 0) { throw new Exception("O campo 'Biometria' não pode estar em branco!"); }
                if (Biometria.Length > Defines.TAM_TEMPLATE_BIO) { throw new Exception("O campo 'Biometria' não pode ser maior do que 512 bytes!"); }


                bytes2 = new byte[1];
                _funcoes.ConverterInt64ParaBCD(pis, ref bytes2, 12);
                bytes = new byte[519];
                bytes[0] = Defines.SEND_BIO_EMPREGADO;
                Array.Copy(bytes2, 0, bytes, 1, 6);
                Array.Copy(Biometria, 0, bytes, 7, Biometria.Length);


                retorno = "";
                return EnviarDadosSYNC(IP, Porta, Senha, bytes, ref retorno, eSentidoDados.Enviando);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }
        #endregion

        #region LER BIOMETRIAS
        /// <summary>
        /// Requests templates one index at a time, from 0 up to at most 10, for one PIS, and stops
        /// at the first non-OK status. The original PIS string, not its parsed digits, goes to the
        /// sink. This method chooses sinks only for Lista, DataTable and ByteArray.
        /// </summary>
        private bool LerBiometriasEmpregado(string IP, int Porta, int Senha, eTipoListaDados Tipo, string PIS, ref DataTable Tabela, ref string Lista, ref int Quantidade, ref byte[][] Biometrias, string SeparadorCampo, string SeparadorRegistro, string SeparadorByte)
        {
            cBiometrias Instancia_Biometrias = null;
            string[] listaPISNull = new string[0];
            try
            {
                switch (Tipo)
                {
                    case eTipoListaDados.Lista: Instancia_Biometrias = new cListaBiometrias(SeparadorCampo, SeparadorRegistro, SeparadorByte); break;
                    case eTipoListaDados.DataTable: Instancia_Biometrias = new cTabBiometrias(SeparadorByte); break;
                    case eTipoListaDados.ByteArray: Instancia_Biometrias = new cByteArrayBiometrias(); break;
                }
                byte index = 0;
                long pis = 0;


                byte[] bytes = new byte[1], bytes2;
                Int64.TryParse(_funcoes.TirarCaracteresEstranhos(PIS), out pis); if (pis == 0) { throw new Exception("O campo 'PIS' não pode ser 0 (zero)!"); }
                _funcoes.ConverterInt64ParaBCD(pis, ref bytes, 12);
                // 8-byte request: command, PIS as 6 BCD bytes, then the template index in the last
                // byte, which is updated in place on each pass.
                byte[] bytesToSend = new byte[8];
                bytesToSend[0] = Defines.GET_BIO_EMPREGADO;
                Array.Copy(bytes, 0, bytesToSend, 1, 6);
                bytesToSend[7] = index;

                byte[] retorno = new byte[1];

                do
                {
                    retorno = new byte[1];
                    if (EnviarDadosSYNC(IP, Porta, Senha, bytesToSend, ref retorno, eSentidoDados.LerBioEmpregado) == false) { return false; }
                    // retorno is the reply without its command byte, so retorno[0] is the status.
                    // A RET_NAO_OK reply still gets here as true, because the status check lets it
                    // through for this command, and it ends the loop.
                    if (retorno[0] == Defines.RET_OK)
                    {
                        // The template is everything after the status byte, which is reply offset
                        // 2 onward.
                        bytes2 = new byte[retorno.Length - 1];
                        Array.Copy(retorno, 1, bytes2, 0, retorno.Length - 1);
                        Instancia_Biometrias.GravarRegistro(PIS, bytes2);
                        index++;
                        bytesToSend[7] = index;
                        // Ten templates is the most this loop reads, so index 10 ends it even
                        // while the device keeps answering OK.
                        if (index == 10) { break; }
                    }
                } while (retorno[0] == Defines.RET_OK);

                // index counts the templates stored, so it ends as the quantity: two OK replies
                // followed by a NAO_OK give 2.
                Quantidade = index;

                Instancia_Biometrias.Fechar(ref Tabela, ref Lista, ref Quantidade, ref listaPISNull, ref Biometrias); return true;
            }
            catch (Exception e)
            {
                ErrorException = e; _log.Adicionar(ErrorException.Message);
                if (Instancia_Biometrias != null)
                { Instancia_Biometrias.Fechar(ref Tabela, ref Lista, ref Quantidade, ref listaPISNull, ref Biometrias); }
                return false;
            }
        }
        #endregion

        #region TABELA DE BIOMETRIAS
        /// <summary>
        /// Gets every PIS through the DataTable employee read and then reads each employee's
        /// templates separately, writing every template with its PIS into one sink. Quantidade ends
        /// as the sum over all employees.
        /// </summary>
        private bool LerBiometrias(string IP, int Porta, int Senha, eTipoListaDados Tipo, string Arquivo, bool AdicionarCabecalho, ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias, string SeparadorCampo, string SeparadorRegistro, string SeparadorByte)
        {
            cBiometrias Instancia_Biometrias = null;
            try
            {
                switch (Tipo)
                {
                    case eTipoListaDados.Arquivo: Instancia_Biometrias = new cArqBiometrias(Arquivo, AdicionarCabecalho, SeparadorCampo, SeparadorByte); break;
                    case eTipoListaDados.Lista: Instancia_Biometrias = new cListaBiometrias(SeparadorCampo, SeparadorRegistro, SeparadorByte); break;
                    case eTipoListaDados.DataTable: Instancia_Biometrias = new cTabBiometrias(SeparadorByte); break;
                    case eTipoListaDados.ByteArray: Instancia_Biometrias = new cByteArrayBiometrias(); break;
                }


                DataTable dtEmpregados = null;
                // The employee table is read with the same timeout settings as the template reads.
                // If it fails, the sink is never closed.
                if (LerEmpregados(IP, Porta, Senha, ref dtEmpregados) == false) { return false; }


                byte[][] BiometriasEmpregado;
                int QuantidadeEmpregado;
                string PIS = "";


                Quantidade = 0;
                foreach (DataRow Linha in dtEmpregados.Rows)
                {
                    QuantidadeEmpregado = 0;
                    // Ten slots, matching the per-employee maximum in the template loop.
                    BiometriasEmpregado = new byte[10][];
                    PIS = Linha["PIS"].ToString();
                    // The boolean result is not checked. An employee whose read finds nothing
                    // contributes no records and adds 0 to the total.
                    LerBiometriasEmpregado(IP, Porta, Senha, PIS, ref QuantidadeEmpregado, ref BiometriasEmpregado);


                    // Only the first QuantidadeEmpregado slots are written. Slots left unfilled stay
                    // null.
                    for (byte i = 0; i < QuantidadeEmpregado; i++)
                    { Instancia_Biometrias.GravarRegistro(PIS, BiometriasEmpregado[i]); }
                    Quantidade += QuantidadeEmpregado;
                }


                Instancia_Biometrias.Fechar(ref Tabela, ref Lista, ref Quantidade, ref ListaPIS, ref Biometrias);


                return true;
            }
            catch (Exception e)
            {
                ErrorException = e;
                _log.Adicionar(ErrorException.Message);
                if (Instancia_Biometrias != null) { Instancia_Biometrias.Fechar(ref Tabela, ref Lista, ref Quantidade, ref ListaPIS, ref Biometrias); }
                return false;
            }
        }
        #endregion

        #endregion
        #endregion
        #endregion

        #region METODOS Chamado principais

        /// <summary>
        /// Central send path. The IP is checked and normalized, the sock sends with the current
        /// timeouts and returns the full reply, TratarRespostaDeStatus decides success from the
        /// status byte, and Sentido selects the parser. Text results go to ValorString and the
        /// biometric read fills ValorBytes.
        /// </summary>
        private bool EnviarDadosSYNC(string IP, int Porta, int Senha, byte[] Dados, ref string ValorString, ref byte[] ValorBytes, eSentidoDados Sentido)
        {
            try
            {
                // Re-rendering the parsed address gives the socket layer plain dotted-quad text,
                // whatever form of IPv4 text the caller passed.
                string IP_STRING = ""; if (IPv4Valido(IP, ref IP_STRING) == false) { return false; }
                byte Transacao = 0; byte[] RetornoCompleto = new byte[1];
                // Transacao is filled through ref but not used afterwards. A failed send returns
                // false here, before any status or parser runs.
                if (_sock.EmpacotarEnviarDados(IP_STRING, Porta, Dados, Senha, ref Transacao, ref RetornoCompleto, TimeoutIntervalo, TimeoutQtdTentativas) == false) { return false; }


                if (TratarRespostaDeStatus(RetornoCompleto) == true)
                {
                    switch (Sentido)
                    {
                        case eSentidoDados.Recebendo:
                            return TratarRespostaDeLeitura(RetornoCompleto, ref ValorString);
                        case eSentidoDados.LerAFD:
                            return TratarRespostaLerAFD(RetornoCompleto, ref ValorString);
                        case eSentidoDados.LerEmpregados:
                            return TratarRespostaLerEmpregados(RetornoCompleto, ref ValorString);
                        case eSentidoDados.LerEmpregado_PeloCracha:
                            return TratarRespostaLerEmpregado_PeloCracha(RetornoCompleto, ref ValorString);
                        case eSentidoDados.LerBioEmpregado:
                            // ValorBytes drops only the command byte and keeps the status byte at
                            // index 0, which the biometric loop relies on.
                            ValorBytes = new byte[RetornoCompleto.Length - 1];
                            Array.Copy(RetornoCompleto, 1, ValorBytes, 0, RetornoCompleto.Length - 1);
                            return true;
                        // Enviando and the unmatched senses count as success once the status check
                        // has passed.
                        default: return true;
                    }
                }
                return false;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Text-only wrapper. The byte output is discarded.
        /// </summary>
        private bool EnviarDadosSYNC(string IP, int Porta, int Senha, byte[] Dados, ref string Valor, eSentidoDados Sentido)
        {
            try
            {
                byte[] ValorBytes = new byte[1];
                return EnviarDadosSYNC(IP, Porta, Senha, Dados, ref Valor, ref ValorBytes, Sentido);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Byte-only wrapper used by the biometric read. The string output is discarded.
        /// </summary>
        private bool EnviarDadosSYNC(string IP, int Porta, int Senha, byte[] Dados, ref byte[] Valor, eSentidoDados Sentido)
        {
            try
            {
                string ValorString = ""; return EnviarDadosSYNC(IP, Porta, Senha, Dados, ref ValorString, ref Valor, Sentido);
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// Reads the status at reply byte 1 and, for RET_NAO_OK, the command sent back at byte 0.
        /// Any status other than RET_OK sets a descriptive ErrorException and returns false, except
        /// in the NAO_OK case below.
        /// </summary>
        private bool TratarRespostaDeStatus(byte[] Pacote)
        {
            byte StatusByte = Pacote[1];
            switch (StatusByte)
            {
                case Defines.RET_OK: return true;//SUCCESS
                case Defines.RET_SENHA_INVALIDA: ErrorException = new Exception("A senha informada não confere com a senha do REP."); break;
                case Defines.RET_DATA_INVALIDA: ErrorException = new Exception("O REP está com uma data inválida."); break;
                case Defines.RET_MRP_CHEIA: ErrorException = new Exception("A Memória de Registro de Ponto (MRP) está cheia."); break;
                case Defines.RET_BIO_EMPREGADO_CHEIO: ErrorException = new Exception("O empregado já atingiu o limite de biometrias por pessoa."); break;
                case Defines.RET_BIO_EMPREGADO_NAO_LOCALIZADO: ErrorException = new Exception("O empregado informado não existe no REP."); break;
                case Defines.RET_BIO_JA_EXISTE: ErrorException = new Exception("A biometria informada já existe no REP."); break;
                case Defines.RET_BIO_MODULO_CHEIO: ErrorException = new Exception("O REP atingiu a capacidade máxima de biometrias."); break;
                // The meaning of RET_NAO_OK depends on the command: invalid employer data, invalid
                // employee data or full work memory, or a full work memory for any other command.
                case Defines.RET_NAO_OK:
                    switch (Pacote[0])
                    {
                        case Defines.SEND_ALT_EMPREGADOR: ErrorException = new Exception("Os dados do Empregador são inválidos."); break;
                        case Defines.SEND_ALT_EMPREGADO: ErrorException = new Exception("A Memória de Trabalho (MT) está cheia ou os dados do Empregado são inválidos."); break;
                        // For the badge lookup and the per-index template read, RET_NAO_OK means
                        // "nothing found" and is passed on as success so the parsers can detect
                        // the empty result.
                        case Defines.GET_EMPREGADO_PELO_CRACHA: case Defines.GET_BIO_EMPREGADO: return true;
                        default: ErrorException = new Exception("A Memória de Trabalho (MT) está cheia."); break;
                    }
                    break;
                case Defines.RET_CMD_NAO_IMPLEMENTADO: ErrorException = new Exception(string.Format("Comando não implementado. Comando={0}", Pacote[0])); break;
                default: ErrorException = new Exception(string.Format("Erro desconhecido. Código={0}", StatusByte)); break;
            }
            return false;
        }
        #endregion

        #region METODOS VALIDADORES

        /// <summary>
        /// Parses through the byte overload and rebuilds the text from the four bytes. Callers
        /// therefore get canonical decimal dotted-quad form or false.
        /// </summary>
        private bool IPv4Valido(string IP, ref string IP_AS_String)
        {
            try
            {
                byte[] IP_AS_BYTEARRAY = new byte[1];
                if (IPv4Valido(IP, ref IP_AS_BYTEARRAY) == false) { return false; }
                StringBuilder sbIP = new StringBuilder();
                sbIP.Append(IP_AS_BYTEARRAY[0]); sbIP.Append("."); sbIP.Append(IP_AS_BYTEARRAY[1]); sbIP.Append("."); sbIP.Append(IP_AS_BYTEARRAY[2]); sbIP.Append("."); sbIP.Append(IP_AS_BYTEARRAY[3]);
                IP_AS_String = sbIP.ToString();
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// IPAddress.Parse throws on text it cannot read, and the catch turns that into false. A
        /// parsed IPv6 address has 16 bytes and is refused by the length check.
        /// </summary>
        private bool IPv4Valido(string IP, ref byte[] IP_AS_Byte)
        {
            try
            {
                System.Net.IPAddress IP_AS_IPADDRESS = System.Net.IPAddress.Parse(IP);
                IP_AS_Byte = IP_AS_IPADDRESS.GetAddressBytes();
                // Only 4-byte results are accepted, so the formatters that copy four address bytes
                // can rely on that length.
                if (IP_AS_Byte.Length != 4)
                {
                    ErrorException = new Exception(string.Format("Endereço IP inválido=[{0}]", IP));
                    return false;
                }
                return true;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }

        /// <summary>
        /// A TimeOut of 0 counts as already expired. Otherwise the result is true only once the
        /// current time is past UltimaData plus TimeOut milliseconds.
        /// </summary>
        private bool VerificarTimeOut(DateTime UltimaData, int TimeOut)
        {
            try
            {
                if (TimeOut == 0) { return true; }
                if (DateTime.Now.CompareTo(UltimaData.AddMilliseconds(TimeOut)) > 0)
                { return true; }
                return false;
            }
            catch (Exception e) { ErrorException = e; _log.Adicionar(ErrorException.Message); return false; }
        }
        #endregion

        #region Dispose

        public void Dispose()
        {
        }
        #endregion
    }
    #endregion
}
