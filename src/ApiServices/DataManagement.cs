/*
 * Request objects for four data operations. Each names a Diller by id and name and carries an
 * IsGreenTelvidor flag. ReplaceTokenDto adds a from-token and a to-token, and TruncateOrderDto
 * adds a cut-off date. Every constructor sets every property, and all properties remain settable
 * afterwards.
 */
using System;

namespace Evnovik.Tool.ApiServices
{
	//ReplaceToken
	public class ReplaceTokenDto
	{
		/// <summary>
		/// Nothing is validated here: null names or tokens, and equal from and to tokens, are
		/// accepted as given.
		/// </summary>
		public ReplaceTokenDto(int dillerId, string dillerName, string fromToken, string toToken, bool isGreenTelvidor)
		{
			DillerId = dillerId;
			DillerName = dillerName;
			FromToken = fromToken;
			ToToken = toToken;
			IsGreenTelvidor = isGreenTelvidor;
		}

		public int DillerId { get; set; }
		public string DillerName { get; set; }
		public string FromToken { get; set; }
		public string ToToken { get; set; }
		public bool IsGreenTelvidor { get; set; }
	}

	//TruncateWarehouse
	public class TruncateWarehouseDto
	{
		public TruncateWarehouseDto(int dillerId, string dillerName, bool isGreenTelvidor)
		{
			DillerId = dillerId;
			DillerName = dillerName;
			IsGreenTelvidor = isGreenTelvidor;
		}

		public bool IsGreenTelvidor { get; set; }
		public int DillerId { get; set; }
		public string DillerName { get; set; }
	}

	//TruncateOrder
	public class TruncateOrderDto
	{
		/// <summary>
		/// ToDate is stored exactly as passed; its DateTime kind and time of day are not normalized
		/// here.
		/// </summary>
		public TruncateOrderDto(int dillerId, string dillerName, DateTime toDate, bool isGreenTelvidor)
		{
			DillerId = dillerId;
			DillerName = dillerName;
			ToDate = toDate;
			IsGreenTelvidor = isGreenTelvidor;
		}

		public int DillerId { get; set; }
		public string DillerName { get; set; }
		public DateTime ToDate { get; set; }
		public bool IsGreenTelvidor { get; set; }
	}

	//TruncateAll
	public class TruncateAllDto
	{
		public TruncateAllDto(int dillerId, string dillerName, bool isGreenTelvidor)
		{
			DillerId = dillerId;
			DillerName = dillerName;
			IsGreenTelvidor = isGreenTelvidor;
		}

		public int DillerId { get; set; }
		public string DillerName { get; set; }
		public bool IsGreenTelvidor { get; set; }
	}

}
