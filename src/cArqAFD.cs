/*
 * Writes each record as one text line to a file recreated at construction and counts records per
 * type in the inherited _qtdTipo. Fechar must come last: it appends a type-9 trailer and then
 * closes the writer.
 */
using System;
using System.Text;
using System.Data;
using System.IO;

namespace	RepGalrenix {
	internal class	cArqAFD :cAFD{
		StreamWriter _arquivo;
		public	cArqAFD(string NomeArquivo) {
			try {
				File.Delete(NomeArquivo);
				// Append mode still starts from an empty file, because the file was deleted just
				// before.
				_arquivo  = new StreamWriter(NomeArquivo, true, Encoding.GetEncoding(28591)); 
				}
			catch {
				throw;
				}
			}
		public	override	bool	GravarRegistro(byte TipoReg, string Registro) {
			try {
				_arquivo.WriteLine(Registro);
				_qtdTipo[TipoReg] += 1;
				return	true;
				}
			catch {
				throw;
				}
			}
		public	override	bool	Fechar(ref DataTable Tabela, ref string Lista) {
			try {
				GravarRegistro(9, MontarTrailer());
				_arquivo.Close();
				return	true;
				}
			catch (System.Exception) {
				return	false;
				}
			}
		}
	}
