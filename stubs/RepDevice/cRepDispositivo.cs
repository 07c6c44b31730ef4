// STAND-IN for the REP time clock, which can't be had here. It is not the device's firmware: a plain
// UDP server on 127.0.0.1 that answers the protocol spoken by src/sockUDP.cs and src/REP.cs, keeping
// its state in memory and computing every reply from what it was sent before.
// Start: mono RepDevice.exe PORT PASSWORD. Each line typed on its input is a badge punched on the clock.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace RepGalrenix
{
    /// <summary>
    /// A background thread started by the constructor blocks on a UDP receive and hands each
    /// datagram, under the _trava lock, to Atender. Atender checks the framing, checksum and
    /// scrambled password, lets Executar change or read the in-memory employer, employee, template
    /// and AFD lists, and sends the reply to the sender's endpoint. Marcar, called from Main for
    /// each non-blank console line, takes the same lock, so punches and network commands never
    /// interleave their changes to these lists. Plain settings are stored in _configuracoes and
    /// returned as stored by LerConfiguracao, while counts, clock time and employer fields are
    /// computed when asked for. Dispose closes the socket first, which makes the pending receive
    /// throw and ends the listener loop, and only then joins the thread.
    /// </summary>
    public class cRepDispositivo : IDisposable
    {
        #region Variáveis privadas
        const byte DLE = 0x0A, SOH = 0x01, ETX = 0x03;
        const int CAPACIDADE_MRP = 100000, CAPACIDADE_BIO = 1000, MAX_BIO_EMPREGADO = 10;
        const UInt16 FABRICANTE = 1, MODELO = 2;
        const UInt32 NUMERO_SERIE = 345;

        UdpClient _udp;
        Thread _thread;
        object _trava = new object();
        cFuncoes _funcoes = new cFuncoes();
        int _senha;
        TimeSpan _ajusteRelogio = TimeSpan.Zero;
        DateTime _inicioOperacao = DateTime.Now;
        string _textoDisplay = "";
        // Employer as sent: TIPO_DOC (1), document (7 BCD), CEI (6 BCD), name (150), place (100).
        byte[] _empregador = new byte[264];
        Dictionary<byte, byte[]> _configuracoes = new Dictionary<byte, byte[]>();
        // Employee: PIS (6 BCD), name (52), badge (20), has-biometrics flag (1).
        List<byte[]> _empregados = new List<byte[]>();
        // Template: PIS (6 BCD), template (TAM_TEMPLATE_BIO).
        List<byte[]> _biometrias = new List<byte[]>();
        // AFD record: its device date and time; type, year (2), month, day, hour, minute, then its data.
        List<KeyValuePair<DateTime, byte[]>> _afd = new List<KeyValuePair<DateTime, byte[]>>();
        #endregion

        #region Propriedades
        public int Porta { get; private set; }

        private DateTime Agora { get { return DateTime.Now + _ajusteRelogio; } }
        #endregion

        #region Construtores
        public cRepDispositivo(int Porta, int Senha)
        {
            _senha = Senha;
            // Mono makes every socket share its port by default; a client socket of the library could then
            // take this port by chance and receive its own request. The stand-in keeps its port to itself.
            _udp = new UdpClient(AddressFamily.InterNetwork);
            _udp.ExclusiveAddressUse = true;
            _udp.Client.Bind(new IPEndPoint(IPAddress.Loopback, Porta));
            this.Porta = ((IPEndPoint)_udp.Client.LocalEndPoint).Port;

            _configuracoes[Defines.GET_IP] = IPAddress.Loopback.GetAddressBytes();
            _configuracoes[Defines.GET_PORT] = BitConverter.GetBytes((UInt16)this.Porta);
            _configuracoes[Defines.GET_MASK] = new byte[] { 255, 0, 0, 0 };
            _configuracoes[Defines.GET_GATEWAY] = IPAddress.Loopback.GetAddressBytes();
            _configuracoes[Defines.GET_HORA_VERAO_INI] = new byte[7];
            _configuracoes[Defines.GET_HORA_VERAO_FIM] = new byte[7];
            _configuracoes[Defines.GET_TIPO_BIOMETRIA] = new byte[] { 1 };
            _configuracoes[Defines.GET_TIPO_LEITOR] = new byte[] { 1 };
            _configuracoes[Defines.GET_NUMEROSERIE] = BitConverter.GetBytes(NUMERO_SERIE);
            _configuracoes[Defines.GET_TAMANHO_MRP] = BitConverter.GetBytes((UInt32)8192);
            _configuracoes[Defines.GET_ESPACO_LIVRE] = BitConverter.GetBytes((UInt32)6144);
            _configuracoes[Defines.GET_MACADDRESS] = new byte[] { 0x02, 0x00, 0x00, 0x00, 0x01, 0x59 };
            _configuracoes[Defines.GET_MODELO] = BitConverter.GetBytes(MODELO);
            _configuracoes[Defines.GET_FABRICANTE] = BitConverter.GetBytes(FABRICANTE);
            _configuracoes[Defines.GET_STATUS_PAPEL] = new byte[] { 0 };
            _configuracoes[Defines.GET_NUMERO_SERIE_COMPLETO] = Juntar(BitConverter.GetBytes(FABRICANTE), BitConverter.GetBytes(MODELO), BitConverter.GetBytes(NUMERO_SERIE));
            _configuracoes[Defines.GET_TIPO_MODULO_BIO] = new byte[] { 1 };
            _configuracoes[Defines.GET_VERSAO_MODULO_BIO] = new byte[] { (byte)'1', (byte)'.', (byte)'0', 0 };
            _configuracoes[Defines.GET_NUMERO_SERIE_MODULO_BIO] = BitConverter.GetBytes((UInt32)6789);

            _thread = new Thread(Escutar);
            _thread.IsBackground = true;
            _thread.Start();
        }
        #endregion

        #region Métodos públicos
        /// <summary>
        /// A badge punched on the clock: a known one adds an AFD type 3 record with its employee's PIS.
        /// </summary>
        public bool Marcar(string Cracha)
        {
            lock (_trava)
            {
                int Posicao = BuscarCracha(Cracha.Trim());
                if (Posicao >= 0) { AdicionarAFD(Defines.TIPO_MARCACAO_PONTO, Parte(_empregados[Posicao], 0, 6)); }
                return Posicao >= 0;
            }
        }

        public void Dispose()
        {
            _udp.Close();
            _thread.Join();
        }

        static void Main(string[] args)
        {
            using (cRepDispositivo Rep = new cRepDispositivo(int.Parse(args[0]), int.Parse(args[1])))
            {
                Console.WriteLine("Stand-in do REP (não é o equipamento) em 127.0.0.1:{0}. Digite um crachá por linha para marcar o ponto.", Rep.Porta);
                string Linha;
                while ((Linha = Console.ReadLine()) != null)
                {
                    if (Linha.Trim() != "" && Rep.Marcar(Linha) == false) { Console.WriteLine("Crachá não cadastrado: [{0}]", Linha.Trim()); }
                }
                Rep._thread.Join();
            }
        }
        #endregion

        #region Métodos privados
        private void Escutar()
        {
            try
            {
                while (true)
                {
                    IPEndPoint Origem = new IPEndPoint(IPAddress.Any, 0);
                    byte[] Pacote = _udp.Receive(ref Origem);
                    lock (_trava) { Atender(Pacote, Origem); }
                }
            }
            catch (Exception) { } //socket fechado
        }

        /// <summary>
        /// Checks the frame DLE SOH T P0..P3 L0 L1 DATA DLE ETX BCC and the password, then answers
        /// DLE SOH T L0 L1 command status payload DLE ETX BCC. A bad frame gets no answer.
        /// </summary>
        private void Atender(byte[] Pacote, IPEndPoint Origem)
        {
            try
            {
                if (Pacote.Length < 13 || Pacote[0] != DLE || Pacote[1] != SOH) { return; }
                int Tamanho = BitConverter.ToUInt16(Pacote, 7);
                if (Tamanho + 12 != Pacote.Length || Pacote[Tamanho + 9] != DLE || Pacote[Tamanho + 10] != ETX || Pacote[Tamanho + 11] != Bcc(Pacote)) { return; }

                byte[] Dados = Parte(Pacote, 9, Tamanho);
                byte[] Carga = new byte[0];
                byte Status;
                if (BitConverter.ToUInt32(Pacote, 3) != _funcoes.EmbaralharSenha(_senha, Pacote[2])) { Status = Defines.RET_SENHA_INVALIDA; }
                else
                {
                    try { Status = Executar(Dados, ref Carga); }
                    catch (Exception) { Status = Defines.RET_NAO_OK; Carga = new byte[0]; }
                }

                byte[] Resposta = Juntar(new byte[] { DLE, SOH, Pacote[2] }, BitConverter.GetBytes((UInt16)(Carga.Length + 2)), new byte[] { Dados[0], Status }, Carga, new byte[] { DLE, ETX, 0 });
                Resposta[Resposta.Length - 1] = Bcc(Resposta);
                _udp.Send(Resposta, Resposta.Length, Origem);
            }
            catch (Exception e) { Console.WriteLine("Erro ao atender: " + e.Message); }
        }

        private byte Executar(byte[] Dados, ref byte[] Carga)
        {
            int Posicao;
            switch (Dados[0])
            {
                case Defines.SEND_IP:
                case Defines.SEND_PORT:
                case Defines.SEND_MASK:
                case Defines.SEND_GATEWAY:
                case Defines.SEND_HORA_VERAO_INI:
                case Defines.SEND_HORA_VERAO_FIM:
                case Defines.SEND_TIPO_BIOMETRIA:
                    // Each setting is read back by the GET code 100 above its SEND code.
                    _configuracoes[(byte)(Dados[0] + 100)] = Parte(Dados, 1, Dados.Length - 1);
                    return Defines.RET_OK;
                case Defines.SEND_PASS:
                    _senha = (int)_funcoes.EmbaralharSenha(BitConverter.ToInt32(Dados, 2), Dados[1]);
                    return Defines.RET_OK;
                case Defines.SEND_REBOOT:
                    return Defines.RET_OK;
                case Defines.SEND_DATA_HORA:
                    DateTime Antes = Agora;
                    _ajusteRelogio = new DateTime(BitConverter.ToInt16(Dados, 1), Dados[3], Dados[4], Dados[5], Dados[6], Dados[7]) - DateTime.Now;
                    AdicionarAFD(Defines.TIPO_AJUSTE_DATA_HORA, DataHora(Antes, false));
                    return Defines.RET_OK;
                case Defines.SEND_TEXTO_DISPLAY:
                    _textoDisplay = _funcoes.CopiarByteArrayParaString(Dados, 1, 20);
                    Console.WriteLine("Display: [{0}]", _textoDisplay);
                    return Defines.RET_OK;
                case Defines.SEND_ALT_EMPREGADOR:
                    _empregador = Parte(Dados, 1, 264);
                    AdicionarAFD(Defines.TIPO_ALT_EMPREGADOR, _empregador);
                    return Defines.RET_OK;
                case Defines.SEND_ALT_EMPREGADO:
                    Posicao = BuscarEmpregado(Dados);
                    byte[] Empregado = Parte(Dados, 1, 79);
                    if (Posicao < 0) { _empregados.Add(Empregado); } else { _empregados[Posicao] = Empregado; }
                    AdicionarAFD(Defines.TIPO_ALT_EMPREGADO, Juntar(new byte[] { (byte)(Posicao < 0 ? 'I' : 'A') }, Parte(Empregado, 0, 58)));
                    return Defines.RET_OK;
                case Defines.SEND_EXC_EMPREGADO:
                    Posicao = BuscarEmpregado(Dados);
                    if (Posicao < 0) { return Defines.RET_BIO_EMPREGADO_NAO_LOCALIZADO; }
                    AdicionarAFD(Defines.TIPO_ALT_EMPREGADO, Juntar(new byte[] { (byte)'E' }, Parte(_empregados[Posicao], 0, 58)));
                    _empregados.RemoveAt(Posicao);
                    _biometrias.RemoveAll(b => MesmoPIS(b, Dados));
                    return Defines.RET_OK;
                case Defines.SEND_BIO_EMPREGADO:
                    if (BuscarEmpregado(Dados) < 0) { return Defines.RET_BIO_EMPREGADO_NAO_LOCALIZADO; }
                    byte[] Biometria = Parte(Dados, 1, 6 + Defines.TAM_TEMPLATE_BIO);
                    if (_biometrias.Exists(b => b.Skip(6).SequenceEqual(Biometria.Skip(6)))) { return Defines.RET_BIO_JA_EXISTE; }
                    if (_biometrias.Count(b => MesmoPIS(b, Dados)) >= MAX_BIO_EMPREGADO) { return Defines.RET_BIO_EMPREGADO_CHEIO; }
                    _biometrias.Add(Biometria);
                    return Defines.RET_OK;
                case Defines.SEND_EXC_BIO_EMPREGADO:
                    _biometrias.RemoveAll(b => MesmoPIS(b, Dados));
                    return Defines.RET_OK;
                case Defines.SEND_EXC_TODAS_BIO:
                    _biometrias.Clear();
                    return Defines.RET_OK;
                case Defines.GET_AFD:
                    // The first record at or after the NSR asked for whose date lies within the two dates.
                    DateTime Inicio = new DateTime(BitConverter.ToInt16(Dados, 5), Dados[7], Dados[8]);
                    DateTime Fim = new DateTime(BitConverter.ToInt16(Dados, 9), Dados[11], Dados[12]);
                    Posicao = _afd.FindIndex(Math.Min(Math.Max(BitConverter.ToInt32(Dados, 1) - 1, 0), _afd.Count), r => r.Key.Date >= Inicio && r.Key.Date <= Fim);
                    Carga = Posicao < 0 ? BitConverter.GetBytes(0) : Juntar(BitConverter.GetBytes(Posicao + 1), _afd[Posicao].Value);
                    return Defines.RET_OK;
                case Defines.GET_EMPREGADO:
                    Posicao = BitConverter.ToInt32(Dados, 1);
                    Carga = Posicao < _empregados.Count ? Juntar(BitConverter.GetBytes(Posicao + 1), _empregados[Posicao]) : BitConverter.GetBytes(0);
                    return Defines.RET_OK;
                case Defines.GET_EMPREGADO_PELO_CRACHA:
                    Posicao = BuscarCracha(_funcoes.CopiarByteArrayParaString(Dados, 1, 20));
                    if (Posicao < 0) { return Defines.RET_NAO_OK; }
                    Carga = Parte(_empregados[Posicao], 0, 6);
                    return Defines.RET_OK;
                case Defines.GET_BIO_EMPREGADO:
                    if (BuscarEmpregado(Dados) < 0) { return Defines.RET_BIO_EMPREGADO_NAO_LOCALIZADO; }
                    byte[][] Biometrias = _biometrias.Where(b => MesmoPIS(b, Dados)).ToArray();
                    if (Dados[7] >= Biometrias.Length) { return Defines.RET_NAO_OK; }
                    Carga = Parte(Biometrias[Dados[7]], 6, Defines.TAM_TEMPLATE_BIO);
                    return Defines.RET_OK;
                default:
                    return LerConfiguracao(Dados[0], ref Carga);
            }
        }

        private byte LerConfiguracao(byte Codigo, ref byte[] Carga)
        {
            if (_configuracoes.ContainsKey(Codigo)) { Carga = _configuracoes[Codigo]; return Defines.RET_OK; }
            switch (Codigo)
            {
                case Defines.GET_DATA_HORA: Carga = DataHora(Agora, true); break;
                case Defines.GET_EMPREGADOR: Carga = Parte(_empregador, 14, 150); break;
                case Defines.GET_DOCUMENTO: Carga = Parte(_empregador, 1, 7); break;
                case Defines.GET_LOCAL: Carga = Parte(_empregador, 164, 100); break;
                case Defines.GET_CEI: Carga = Parte(_empregador, 8, 6); break;
                case Defines.GET_TIPO_DOC: Carga = Parte(_empregador, 0, 1); break;
                case Defines.GET_CABECALHO: Carga = Juntar(Parte(_empregador, 0, 164), _configuracoes[Defines.GET_NUMERO_SERIE_COMPLETO]); break;
                case Defines.GET_QTD_EMPREGADOS: Carga = BitConverter.GetBytes((UInt32)_empregados.Count); break;
                case Defines.GET_QTD_LANCAMENTOS: Carga = BitConverter.GetBytes((UInt32)_afd.Count(r => r.Value[0] == Defines.TIPO_MARCACAO_PONTO)); break;
                case Defines.GET_INI_OPERACAO: Carga = DataHora(_inicioOperacao, true); break;
                case Defines.GET_ULT_REGISTRO: Carga = _afd.Count == 0 ? new byte[7] : DataHora(_afd.Last().Key, true); break;
                case Defines.GET_NSR_ATUAL: Carga = BitConverter.GetBytes((UInt32)_afd.Count); break;
                case Defines.GET_REGISTROS_LIVRES: Carga = BitConverter.GetBytes((UInt32)(CAPACIDADE_MRP - _afd.Count)); break;
                case Defines.GET_QTD_BIOMETRIAS: Carga = BitConverter.GetBytes((UInt32)_biometrias.Count); break;
                case Defines.GET_BIOMETRIAS_LIVRES: Carga = BitConverter.GetBytes((UInt32)(CAPACIDADE_BIO - _biometrias.Count)); break;
                default: return Defines.RET_CMD_NAO_IMPLEMENTADO;
            }
            return Defines.RET_OK;
        }

        private void AdicionarAFD(byte Tipo, byte[] Registro)
        {
            DateTime Data = Agora;
            _afd.Add(new KeyValuePair<DateTime, byte[]>(Data, Juntar(new byte[] { Tipo }, DataHora(Data, false), Registro)));
        }

        private int BuscarEmpregado(byte[] Dados)
        {
            return _empregados.FindIndex(e => MesmoPIS(e, Dados));
        }

        private int BuscarCracha(string Cracha)
        {
            return _empregados.FindIndex(e => Cracha != "" && _funcoes.CopiarByteArrayParaString(e, 58, 20) == Cracha);
        }

        /// <summary>
        /// Compares a stored record's PIS (its first 6 bytes) with the PIS of a request (bytes 1 to 6).
        /// </summary>
        private bool MesmoPIS(byte[] Registro, byte[] Dados)
        {
            return Registro.Take(6).SequenceEqual(Dados.Skip(1).Take(6));
        }

        private byte[] DataHora(DateTime Data, bool Segundos)
        {
            byte[] Bytes = Juntar(BitConverter.GetBytes((Int16)Data.Year), new byte[] { (byte)Data.Month, (byte)Data.Day, (byte)Data.Hour, (byte)Data.Minute });
            return Segundos ? Juntar(Bytes, new byte[] { (byte)Data.Second }) : Bytes;
        }

        private static byte Bcc(byte[] Pacote)
        {
            return (byte)(Pacote.Take(Pacote.Length - 1).Sum(b => (int)b) % 256);
        }

        private static byte[] Parte(byte[] Dados, int Inicio, int Tamanho)
        {
            return Dados.Skip(Inicio).Take(Tamanho).ToArray();
        }

        private static byte[] Juntar(params byte[][] Partes)
        {
            return Partes.SelectMany(p => p).ToArray();
        }
        #endregion
    }
}
