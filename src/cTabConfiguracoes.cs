/*
 * Collects configuration records as rows of a two-column table, Parametro and Valor, and Fechar
 * passes that same table instance out through its Tabela argument, leaving Lista untouched.
 */
using System;
using System.Data;

namespace RepGalrenix
{
  class cTabConfiguracoes:cConfiguracoes
  {
    private DataTable _tabela;

    public cTabConfiguracoes()
    {
      try
      {
        _tabela = new DataTable();
        _tabela.Columns.Add("Parametro", typeof(string));
        _tabela.Columns.Add("Valor", typeof(string));
      }
      catch { throw; }
    }

    public override bool GravarRegistro(string Registro)
    {
      try
      {
        // The header "3" from Abrir gets no row: the column names stand for it.
        if (Registro == "3") { return true; }
        // Only the first two ';'-separated fields are used: "Porta;3000;x" stores Porta and 3000,
        // while a record with no ';' makes registro[1] throw out of range.
        string[] registro = Registro.Split(new char[] { ';' });

        DataRow Linha = _tabela.NewRow();
        Linha["Parametro"] = registro[0];
        Linha["Valor"] = registro[1];
        _tabela.Rows.Add(Linha);

        return true;
      }
      catch { throw; }
    }

    public override bool Fechar(ref DataTable Tabela, ref string Lista)
    {
      try
      {
        Tabela = _tabela;
        return true;
      }
      catch (Exception) { return false; } //ignora qquer erro
    }
  }
}
