/*
 * Writes configuration records as lines of a text file: the constructor starts the file empty,
 * each GravarRegistro call adds one line, and Fechar closes it, leaving both ref arguments
 * untouched.
 */
using System;
using System.Text;
using System.IO;
using System.Data;

namespace RepGalrenix
{
  class cArqConfiguracoes:cConfiguracoes
  {
    StreamWriter _arquivo; //arquivo .ini

    public cArqConfiguracoes(string NomeArquivo)
    {
      try
      {
        File.Delete(NomeArquivo); //apaga arquivo para evitar duplicidade
        // After the delete the writer starts from an empty file, so each instance produces only
        // its own records.
        _arquivo = new StreamWriter(NomeArquivo, true, Encoding.GetEncoding(28591));
      }
      catch { throw; }
    }

    public override bool GravarRegistro(string Registro)
    {
      try
      {
        _arquivo.WriteLine(Registro);
        return true;
      }
      catch { throw; }
    }

    public override bool Fechar(ref DataTable Tabela, ref string Lista)
    {
      try
      {
        _arquivo.Close();
        return true;
      }
      catch (Exception) { return false; } //ignora qquer erro
    }

  }
}
