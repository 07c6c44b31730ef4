/*
 * Gathers pairs of a PIS value and a byte array and delivers them, depending on the class chosen,
 * as two parallel arrays, one delimited string, a two-column DataTable or a text file. Callers
 * call GravarRegistro once per pair and Fechar at the end. Each Fechar fills only the ref
 * parameters of its own output form and leaves the others as passed. The three text forms write
 * every byte as its decimal value, joined by a byte separator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Data;

namespace RepGalrenix
{
    abstract class cBiometrias
    {
        public abstract bool GravarRegistro(string PIS, byte[] Biometria);
        public abstract bool Fechar(ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias);
    }

    class cByteArrayBiometrias: cBiometrias
    {
        #region Variáveis privadas
        /// <summary>
        /// The two lists stay in step: entry i of _pis belongs to entry i of _biometrias.
        /// </summary>
        List<string> _pis = new List<string>();
        List<byte[]> _biometrias = new List<byte[]>();
        #endregion
        #region métodos públicos
        public override bool GravarRegistro(string PIS, byte[] Biometria)
        {
            try
            {
                this._pis.Add(PIS);
                this._biometrias.Add(Biometria);
                return true;
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Builds new arrays of Quantidade entries, but the byte arrays inside are the same objects
        /// that were passed in, so a change made through either side shows in both.
        /// </summary>
        public override bool Fechar(ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias)
        {
            try
            {
                Quantidade = _pis.Count;
                ListaPIS = new string[Quantidade];
                Biometrias = new byte[Quantidade][];
                for (int i = 0; i < Quantidade; i++)
                {
                    ListaPIS[i] = _pis[i];
                    Biometrias[i] = _biometrias[i];
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

    class cListaBiometrias : cBiometrias
    {
        #region Variáveis privadas
        StringBuilder _lista;
        string _separadorCampo;
        string _separadorRegistro;
        string _separadorByte;
        #endregion
        #region Métodos públicos
        /// <summary>
        /// Empty arguments keep the defaults: ';' between PIS and bytes, '|' between records and
        /// ',' between bytes.
        /// </summary>
        public cListaBiometrias(string SeparadorCampo, string SeparadorRegistro, string SeparadorByte)
        {
            try
            {
                _lista = new StringBuilder();
                _separadorCampo = ";";
                _separadorRegistro = "|";
                _separadorByte = ",";
                if (SeparadorCampo != "")
                {
                    _separadorCampo = SeparadorCampo;
                }
                if (SeparadorRegistro != "")
                {
                    _separadorRegistro = SeparadorRegistro;
                }
                if (SeparadorByte != "")
                {
                    _separadorByte = SeparadorByte;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Writes PIS, the field separator and the bytes in decimal. With the defaults, PIS X and
        /// bytes {1, 20, 255} give X;1,20,255, and each later record is prefixed with '|'. A null
        /// Biometria throws in the loop.
        /// </summary>
        public override bool GravarRegistro(string PIS, byte[] Biometria)
        {
            try
            {
                StringBuilder registro = new StringBuilder();
                if (!_lista.ToString().Equals(""))
                {
                    registro.Append(_separadorRegistro);
                }
                registro.Append(PIS);
                registro.Append(_separadorCampo);
                foreach (byte value in Biometria)
                {
                    registro.Append(value);
                    registro.Append(_separadorByte);
                }
                // TrimEnd treats the separator as a set of characters and removes every trailing
                // one, which strips the separator left after the last byte. With a two-character
                // separator such as ", ", any trailing comma or space goes.
                _lista.Append(registro.ToString().TrimEnd(_separadorByte.ToCharArray()));
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias)
        {
            try
            {
                Lista = _lista.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

    class cTabBiometrias : cBiometrias
    {
        #region Variáveis privadas
        private DataTable _tabela;
        private string _separadorByte;
        #endregion
        #region Métodos públicos
        public cTabBiometrias(string SeparadorByte)
        {
            try
            {
                this._separadorByte = ",";
                if (SeparadorByte != "")
                {
                    this._separadorByte = SeparadorByte;
                }
                this._tabela = new DataTable();
                this._tabela.Columns.Add("PIS", typeof(string));
                this._tabela.Columns.Add("Biometria", typeof(string));

            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Stores the same decimal text as cListaBiometrias, without the PIS prefix, in the
        /// Biometria column; {1, 20, 255} becomes 1,20,255.
        /// </summary>
        public override bool GravarRegistro(string PIS, byte[] Biometria)
        {
            try
            {
                StringBuilder auxiliar = new StringBuilder();
                foreach (byte value in Biometria)
                {
                    auxiliar.Append(value);
                    auxiliar.Append(_separadorByte);
                }
                var linha = this._tabela.NewRow();
                linha["PIS"] = PIS;
                linha["Biometria"] = auxiliar.ToString().TrimEnd(_separadorByte.ToCharArray());
                this._tabela.Rows.Add(linha);
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias)
        {
            try
            {
                // Hands out the internal table itself, so later GravarRegistro calls keep adding
                // rows to the caller's table.
                Tabela = _tabela;
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

    class cArqBiometrias : cBiometrias
    {
        #region Variáveis privadas
        System.IO.StreamWriter _arquivo;
        string _separadorCampo;
        string _separadorByte;
        bool _adicionarCabecalho;
        #endregion
        #region Métodos públicos
        /// <summary>
        /// Any existing file at NomeArquivo is removed first, so the writer starts from an empty
        /// file even though it opens in append mode. Text is written in ISO-8859-1.
        /// </summary>
        public cArqBiometrias(string NomeArquivo, bool AdicionarCabecalho, string SeparadorCampo, string SeparadorByte)
        {
            try
            {
                _separadorCampo = ";";
                _separadorByte = ",";
                if (SeparadorCampo != "")
                {
                    _separadorCampo = SeparadorCampo;
                }
                if (SeparadorByte != "")
                {
                    _separadorByte = SeparadorByte; 
                }
                System.IO.File.Delete(NomeArquivo);
                _arquivo = new System.IO.StreamWriter(NomeArquivo, true, System.Text.Encoding.GetEncoding("ISO-8859-1"));
                _adicionarCabecalho = AdicionarCabecalho;
                if (_adicionarCabecalho)
                {
                    // With the header option, the file begins with a line holding 4, and each
                    // record line below starts with 1 and the field separator.
                    _arquivo.WriteLine("4");
                }
            }
            catch
            {
                throw;
            }
        }
        public override bool GravarRegistro(string PIS, byte[] Biometria)
        {
            try
            {
                StringBuilder registro = new StringBuilder();
                if (_adicionarCabecalho)
                {
                    registro.Append("1");
                    registro.Append(_separadorCampo);
                }
                registro.Append(PIS);
                registro.Append(_separadorCampo);
                foreach (byte value in Biometria)
                {
                    registro.Append(value);
                    registro.Append(_separadorByte);
                }
                _arquivo.WriteLine(registro.ToString().TrimEnd(_separadorByte.ToCharArray()));
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista, ref int Quantidade, ref string[] ListaPIS, ref byte[][] Biometrias)
        {
            try
            {
                // Closing flushes buffered lines to the file; until then they may sit in the
                // writer's buffer, and writing after this call throws.
                _arquivo.Close();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }
}
