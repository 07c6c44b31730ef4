/*
 * Collects employee records, given as semicolon-separated text, into a delimited string, a
 * four-column DataTable or a file. Abrir must run before any record: it sets AdicionarCabecalho,
 * which the file writer checks on every line. When the flag is on, Abrir also passes the marker
 * record "2" through GravarRegistro. Fechar then hands back the string or table, or closes the
 * file.
 */
using System;
using System.Linq;
using System.Text;
using System.Data;

namespace RepGalrenix
{
    abstract class cCadEmpregados
    {
        #region Variáveis protegidas
        /// <summary>
        /// Stays false unless Abrir sets it.
        /// </summary>
        protected bool AdicionarCabecalho;
        #endregion
        #region Métodos públicos
        public abstract bool GravarRegistro(string Registro);
        public abstract bool Fechar(ref DataTable Tabela, ref string Lista);
        public void Abrir(bool AdicionarCabecalho)
        {
            try
            {
                this.AdicionarCabecalho = AdicionarCabecalho;
                if (this.AdicionarCabecalho)
                {
                    GravarRegistro("2");
                }
            }
            catch
            {
                throw;
            }
        }
        #endregion
    }

    class cListaEmpregados : cCadEmpregados
    {
        #region Variáveis privadas
        StringBuilder _lista;
        string _separadorCampo;
        string _separadorRegistro;
        #endregion
        #region Métodos públicos
        public cListaEmpregados(string SeparadorCampo, string SeparadorRegistro)
        {
            try
            {
                this._lista = new StringBuilder();
                this._separadorCampo = ";";
                this._separadorRegistro = "|";
                if (SeparadorCampo != "")
                {
                    this._separadorCampo = SeparadorCampo;
                }
                if (SeparadorRegistro != "")
                {
                    this._separadorRegistro = SeparadorRegistro;
                }
            }
            catch
            {
                throw;
            }
        }
        /// <summary>
        /// Every ';' inside Registro becomes the field separator, and records after the first are
        /// preceded by the record separator. With ',' and '|', the records A;B;C;D and E;F;G;H give
        /// A,B,C,D|E,F,G,H. The header marker 2 becomes the first record.
        /// </summary>
        public override bool GravarRegistro(string Registro)
        {
            try
            {
                if (!this._lista.ToString().Equals(""))
                {
                    this._lista.Append(this._separadorRegistro);
                }
                this._lista.Append(Registro.Replace(";", this._separadorCampo));
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista)
        {
            try
            {
                Lista = this._lista.ToString();
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        #endregion
    }

    class cTabEmpregados : cCadEmpregados
    {
        #region Variáveis privadas
        DataTable _tabela;
        #endregion
        #region Métodos públicos
        public cTabEmpregados()
        {
            try
            {
                _tabela = new System.Data.DataTable();
                _tabela.Columns.Add("PIS", typeof(string));
                _tabela.Columns.Add("Nome", typeof(string));
                _tabela.Columns.Add("Cracha", typeof(string));
                _tabela.Columns.Add("PossuiBiometria", typeof(string));
            }
            catch
            {
                throw;
            }

        }
        public override bool GravarRegistro(string Registro)
        {
            try
            {
                // The header "2" from Abrir gets no row: the column names stand for it.
                if (Registro == "2") { return true; }
                // Registro must hold at least four ';'-separated values: PIS, Nome, Cracha and
                // PossuiBiometria, in that order. Fewer throw IndexOutOfRangeException; extra
                // values are dropped.
                string[] campos = Registro.Split(';');
                var linha = _tabela.NewRow();
                linha["PIS"] = campos[0];
                linha["Nome"] = campos[1];
                linha["Cracha"] = campos[2];
                linha["PossuiBiometria"] = campos[3];
                _tabela.Rows.Add(linha);
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista)
        {
            try
            {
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

    class cArqEmpregados : cCadEmpregados
    {
        #region Variáveis privadas
        System.IO.StreamWriter _arquivo;
        #endregion
        #region Métodos públicos
        public cArqEmpregados(string NomeArquivo)
        {
            try
            {
                // Removes any old file so the append-mode writer starts empty; lines are written
                // in ISO-8859-1.
                System.IO.File.Delete(NomeArquivo);
                this._arquivo = new System.IO.StreamWriter(NomeArquivo, true, System.Text.Encoding.GetEncoding("ISO-8859-1"));
            }
            catch
            {
                throw;
            }
        }
        public override bool GravarRegistro(string Registro)
        {
            try
            {
                var tipo = "";
                if (AdicionarCabecalho)
                {
                    tipo = "1;";
                }
                // A record equal to 2 is always written bare, whatever the flag holds.
                if(Registro=="2")
                {
                    tipo = "";
                }
                this._arquivo.WriteLine(tipo + Registro);
                return true;
            }
            catch
            {
                throw;
            }
        }
        public override bool Fechar(ref DataTable Tabela, ref string Lista)
        {
            try
            {
                // Closing flushes the buffered lines to the file.
                this._arquivo.Close();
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
