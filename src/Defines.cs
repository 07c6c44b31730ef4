/*
 * Holds the byte codes the program shares: reply status codes, document-type codes, command codes
 * for setting and reading values, and record-type codes, plus one int size. Command codes add a
 * base of 50, 100, 150 or 200 to a function number, so matching send and get codes line up, such
 * as SEND_IP 1 and GET_IP 101.
 */
namespace	RepGalrenix {
	static class	Defines {
		/// <summary>
		/// Reply status codes: 0x00 is success, 0x01 to 0x03 form a low group, and the rest sit at
		/// the top of the byte range, 0xFA to 0xFF.
		/// </summary>
		public	const	byte	RET_OK							= 0x00;
		public	const	byte	RET_MRP_CHEIA					= 0x01;
		public	const	byte	RET_DATA_INVALIDA				= 0x02;
		public	const	byte	RET_CMD_NAO_IMPLEMENTADO		= 0x03;
		public	const	byte	RET_BIO_JA_EXISTE				= 0xFA;
		public	const	byte	RET_BIO_EMPREGADO_CHEIO			= 0xFB;
		public	const	byte	RET_BIO_MODULO_CHEIO			= 0xFC;
		public	const	byte	RET_BIO_EMPREGADO_NAO_LOCALIZADO= 0xFD;
		public	const	byte	RET_NAO_OK						= 0xFE;
		public	const	byte	RET_SENHA_INVALIDA				= 0xFF;
		/// <summary>
		/// Values 1 and 2 also appear as SEND_IP and SEND_PORT, so a byte's meaning depends on the
		/// field it is read from.
		/// </summary>
		public	const	byte	TIPO_DOC_CNPJ					= 0x01;
		public	const	byte	TIPO_DOC_CPF					= 0x02;
		/// <summary>
		/// Codes 0x01 to 0x0C are the bare function numbers, with no base added.
		/// </summary>
		public	const	byte	SEND_IP				= 0x01;
		public	const	byte	SEND_PORT			= 0x02;
		public	const	byte	SEND_MASK			= 0x03;
		public	const	byte	SEND_GATEWAY		= 0x04;
		public	const	byte	SEND_ID_TYPE		= 0x05;
		public	const	byte	SEND_HORA_VERAO_INI	= 0x06;
		public	const	byte	SEND_HORA_VERAO_FIM	= 0x07;
		public	const	byte	SEND_PASS			= 0x08;
		public	const	byte	SEND_REBOOT			= 0x09;
		public	const	byte	SEND_DATA_HORA		= 0x0A;
		public	const	byte	SEND_TEXTO_DISPLAY	= 0x0B;
		public	const	byte	SEND_TIPO_BIOMETRIA = 0x0C;
		/// <summary>
		/// 0x33 is 51, that is 50 plus function 1, and the run goes on to 0x38, which is 56.
		/// </summary>
		public	const	byte	SEND_ALT_EMPREGADOR	= 0x33;	//(50 + FUNCAO_ATUAL)
		public	const	byte	SEND_ALT_EMPREGADO	= 0x34;	//(50 + FUNCAO_ATUAL)
		public	const	byte	SEND_EXC_EMPREGADO  = 0x35;	//(50 + FUNCAO_ATUAL)
		public	const	byte	SEND_BIO_EMPREGADO  = 0x36;	//(50 + FUNCAO_ATUAL)
		public	const	byte	SEND_EXC_BIO_EMPREGADO= 0x37;	//(50 + FUNCAO_ATUAL)
		public	const	byte	SEND_EXC_TODAS_BIO	= 0x38;	//(50 + FUNCAO_ATUAL)
		/// <summary>
		/// Each code is 100 plus the function number of its send counterpart; for example, 0x65 =
		/// 101 = 100 + SEND_IP.
		/// </summary>
		public	const	byte	GET_IP				= 0x65;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_PORT			= 0x66;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_MASK			= 0x67;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_GATEWAY			= 0x68;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_ID_TYPE			= 0x69;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_HORA_VERAO_INI	= 0x6A;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_HORA_VERAO_FIM	= 0x6B;	//(100 + FUNCAO_ATUAL)
		/// <summary>
		/// 0x6C and 0x6D are skipped; 0x6E is 110, which pairs with SEND_DATA_HORA 0x0A = 10.
		/// </summary>
		public	const	byte	GET_DATA_HORA		= 0x6E;	//(100 + FUNCAO_ATUAL)
		/// <summary>
		/// 0x70 is 112 = 100 + 12, which pairs with SEND_TIPO_BIOMETRIA 0x0C.
		/// </summary>
		public	const	byte	GET_TIPO_BIOMETRIA  = 0x70;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_TIPO_LEITOR	 	= 0x71;	//(100 + FUNCAO_ATUAL)
		public	const	byte	GET_VERSAO			= 0x72;	//(100 + FUNCAO_ATUAL)
		/// <summary>
		/// Base 150: 0x97 is 151, and the run goes on to 0x9A, which is 154.
		/// </summary>
		public	const	byte	GET_AFD				= 0x97;	//(150 + FUNCAO_ATUAL)
		public	const	byte	GET_EMPREGADO		= 0x98;	//(150 + FUNCAO_ATUAL)
		public	const	byte	GET_EMPREGADO_PELO_CRACHA= 0x99;	//(150 + FUNCAO_ATUAL)
		public	const	byte	GET_BIO_EMPREGADO	= 0x9A;	//(150 + FUNCAO_ATUAL)
		/// <summary>
		/// Base 200: codes run without gaps from 0xC9, 201, to 0xE1, 225.
		/// </summary>
		public	const	byte	GET_NUMEROSERIE		= 0xC9;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_EMPREGADOR		= 0xCA;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_DOCUMENTO		= 0xCB;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_LOCAL			= 0xCC;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_QTD_EMPREGADOS	= 0xCD;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_QTD_LANCAMENTOS	= 0xCE;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_INI_OPERACAO	= 0xCF;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_ULT_REGISTRO	= 0xD0;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_NSR_ATUAL		= 0xD1;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_REGISTROS_LIVRES= 0xD2;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_TAMANHO_MRP		= 0xD3;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_ESPACO_LIVRE	= 0xD4;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_MACADDRESS		= 0xD5;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_MODELO			= 0xD6;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_FABRICANTE		= 0xD7;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_CEI				= 0xD8;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_TIPO_DOC		= 0xD9;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_STATUS_PAPEL	= 0xDA;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_NUMERO_SERIE_COMPLETO= 0xDB;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_CABECALHO		= 0xDC;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_QTD_BIOMETRIAS	= 0xDD;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_BIOMETRIAS_LIVRES= 0xDE;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_TIPO_MODULO_BIO	= 0xDF;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_VERSAO_MODULO_BIO=0xE0;	//(200 + FUNCAO_ATUAL)
		public	const	byte	GET_NUMERO_SERIE_MODULO_BIO=0xE1;	//(200 + FUNCAO_ATUAL)
		/// <summary>
		/// Record-type codes; value 1 has no constant here, and the trailer type 9 in cArqAFD is a
		/// literal.
		/// </summary>
		public	const	byte	TIPO_SEM_REGISTRO			= 0;
		public	const	byte	TIPO_ALT_EMPREGADOR			= 2;
		public	const	byte	TIPO_MARCACAO_PONTO			= 3;
		public	const	byte	TIPO_AJUSTE_DATA_HORA		= 4;
		public	const	byte	TIPO_ALT_EMPREGADO			= 5;
		/// <summary>
		/// Unlike the other constants this size is an int, since 512 does not fit in a byte.
		/// </summary>
		public const int TAM_TEMPLATE_BIO = 512;
		}
	}
