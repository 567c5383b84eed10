/*
 * Computes derived register values from readings of other Register objects. Each entry in the 1F
 * and 3F maps pairs a target descriptor with an Info object that holds the source descriptors and
 * a function that combines their read results. Init stores the device-type library and logger,
 * then copies every common entry into both maps, so the maps hold their full contents only after
 * Init has run. Each combining function receives results in the same order as its descriptor
 * array, turns them into apparent power, a power factor scaled by 1000, or a line-to-line voltage,
 * and returns one GetDataResult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SelraNix;
using Add.DevTypeRef;
using Add.Interfaces;
using Add.Interfaces.Windows;

namespace SoldeMex.ConsoleRequestManager
{
	class FictiveObjectsProcessor
	{
		/// <summary>
		/// Builds a descriptor for attribute number 2 of a Register-class object, using the given
		/// bytes as its logical name.
		/// </summary>
		private static AttributeDescriptor RegisterValue(params byte[] ln)
		{
			return new AttributeDescriptor((ushort)InterfaceClass.Register, ln, 2);
		}

		/// <summary>
		/// Инициализируем класс, передаем параметры, необходимые для работы
		/// </summary>
		/// <param name="devTypeRef">Библиотека конфигураций приборов учета</param>
		public void Init(IDevTypeRef devTypeRef, ILog logger)
		{
			_devTypeRef = devTypeRef;
			_logger = logger;
			// Dictionary.Add throws on a key that is already present, so a second call to Init, or
			// a common key that already exists in either map, raises an exception.
			foreach (var pair in _requestsMapCommon) 
			{
				_requestsMap1F.Add(pair.Key, pair.Value);
				_requestsMap3F.Add(pair.Key, pair.Value);
			}
		}

		public CosemApdu ProcessRequest(CosemApdu apduRequest, DevType deviceType)
		{
			return apduRequest;
		}

		public CosemApdu ProcessResponse(CosemApdu apduRequest, CosemApdu apduResponse, DevType deviceType)
		{
			return apduResponse;
		}

		/// <summary>
		/// Returns OtherReason for an empty array, otherwise the first non-Success status found. If
		/// every status is Success, it checks the count, where an expectedCount of 0 accepts any
		/// count. For example, three successful results with expectedCount 4 give OtherReason.
		/// </summary>
		private static DataAccessResult CheckDataResult(GetDataResult[] getDataResults, int expectedCount)
		{
			if (!getDataResults.Any())
				return DataAccessResult.OtherReason;
			var getDataResult = getDataResults.Select(x => x.Result).FirstOrDefault(x => x != DataAccessResult.Success);
			if (getDataResult != DataAccessResult.Success)
				return getDataResult;
			return (expectedCount == 0) || (getDataResults.Length == expectedCount) ? DataAccessResult.Success : DataAccessResult.OtherReason;
		}

		/// <summary>
		/// Needs exactly four successful results ordered as two active and then two reactive
		/// readings, and returns sqrt((p1+p2)²+(q1+q2)²) rounded to a uint. For example, p1=300,
		/// p2=0, q1=400 and q2=0 give 500.
		/// </summary>
		private static GetDataResult Power(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var dataResult = CheckDataResult(getDataResultsArray, 4);
			if (dataResult != DataAccessResult.Success)
			{
				return new GetDataResult(dataResult);
			}
			var p1 = getDataResultsArray[0].Value.DoubleLongUnsigned;
			var p2 = getDataResultsArray[1].Value.DoubleLongUnsigned;
			var q1 = getDataResultsArray[2].Value.DoubleLongUnsigned;
			var q2 = getDataResultsArray[3].Value.DoubleLongUnsigned;
			var sq = (uint)Math.Round(Math.Sqrt(Math.Pow(p1 + p2, 2) + Math.Pow(q1 + q2, 2)));
			return new GetDataResult(new Data(Data.Tag.DoubleLongUnsigned, sq));
		}

		/// <summary>
		/// Needs nine results in three groups of three, each group being a signed active value
		/// followed by two unsigned reactive values. It takes each group's magnitude, sums the
		/// three magnitudes and rounds only the total. For example, groups (3,4,0), (3,0,4) and
		/// (0,0,0) give 5+5+0 = 10.
		/// </summary>
		private static GetDataResult Power3F(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var dataResult = CheckDataResult(getDataResultsArray, 9);
			if(dataResult != DataAccessResult.Success)
			{
				return new GetDataResult(dataResult);
			}
			int pa1 = getDataResultsArray[0].Value.DoubleLong;
			uint paq1 = getDataResultsArray[1].Value.DoubleLongUnsigned;
			uint paq2 = getDataResultsArray[2].Value.DoubleLongUnsigned;
			int pb1 = getDataResultsArray[3].Value.DoubleLong;
			uint pbq1 = getDataResultsArray[4].Value.DoubleLongUnsigned;
			uint pbq2 = getDataResultsArray[5].Value.DoubleLongUnsigned;
			int pc1 = getDataResultsArray[6].Value.DoubleLong;
			uint pcq1 = getDataResultsArray[7].Value.DoubleLongUnsigned;
			uint pcq2 = getDataResultsArray[8].Value.DoubleLongUnsigned;
			double sa = Math.Sqrt(Math.Pow(pa1, 2) + Math.Pow(paq1 + paq2, 2));
			double sb = Math.Sqrt(Math.Pow(pb1, 2) + Math.Pow(pbq1 + pbq2, 2));
			double sc = Math.Sqrt(Math.Pow(pc1, 2) + Math.Pow(pcq1 + pcq2, 2));
			var sq = (uint) Math.Round(sa + sb + sc);
			return new GetDataResult(new Data(Data.Tag.DoubleLongUnsigned, sq));
		}

		/// <summary>Реализация алгоритма: если все значения равны нулю, то косинус = 1.000, иначе Cos=(P1+P2)/S</summary>
		private static GetDataResult CosF(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var dataResult = CheckDataResult(getDataResultsArray, 4);
			if (dataResult != DataAccessResult.Success)
			{
				return new GetDataResult(dataResult);
			}
			var p1 = getDataResultsArray[0].Value.DoubleLongUnsigned;
			var p2 = getDataResultsArray[1].Value.DoubleLongUnsigned;
			var q1 = getDataResultsArray[2].Value.DoubleLongUnsigned;
			var q2 = getDataResultsArray[3].Value.DoubleLongUnsigned;
			// 1000 stands for a factor of 1.000 and is kept when all four inputs are zero, which
			// also keeps the division below from dividing by zero.
			short cos = 1000;
			if(p1 !=0 || p2 !=0 || q1 != 0 || q2 != 0)
			{
				var s = Math.Sqrt(Math.Pow(p1 + p2, 2) + Math.Pow(q1 + q2, 2));
				// For example, p1=300, p2=0, q1=400 and q2=0 give s=500 and cos=600. Any nonzero
				// p2 then flips the sign, so p1=0, p2=300 and q1=400 give -600.
				cos = (short)Math.Round(1000d * (p1 + p2) / (s));
				if (p2 != 0) cos *= -1;
			}
			return new GetDataResult(new Data(Data.Tag.Long, cos));
		}

		/// <summary>
		/// Uses the law of cosines on two phase voltages and the angle between them in degrees,
		/// taken from the third result. It reads indices directly without checking statuses, so the
		/// caller must supply at least three entries. For example, ua=ub=230 at 120° gives
		/// sqrt(158700)≈398.
		/// </summary>
		private static GetDataResult VoltageAb(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var ua = getDataResultsArray[0].Value.LongUnsigned;
			var ub = getDataResultsArray[1].Value.LongUnsigned;
			double cos = Math.Cos(getDataResultsArray[2].Value.LongUnsigned*Math.PI/180);
			// The result is 0 whenever either voltage is 0. Math.Abs stops a tiny negative value
			// caused by rounding from making Sqrt return NaN.
			short v = ((ua == 0) || (ub == 0)) ? (short)0 : (short)Math.Round(Math.Sqrt(Math.Abs((double)ua * ua + ub * ub - 2d * ua * ub * cos)));
			return new GetDataResult(new Data(Data.Tag.LongUnsigned, v));
		}

		private static GetDataResult VoltageBc(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var ub = getDataResultsArray[0].Value.LongUnsigned;
			var uc = getDataResultsArray[1].Value.LongUnsigned;
			var ub2 = getDataResultsArray[2].Value.LongUnsigned;
			// The angle is the difference of two angle readings. The ushort operands are promoted
			// to int, so a negative difference is allowed, and cosine gives the same value for ±θ.
			// For example, readings of 120 and 240 give 120°.
			double cos = Math.Cos((getDataResultsArray[3].Value.LongUnsigned - ub2) * Math.PI / 180);
			short v = ((ub == 0) || (uc == 0)) ? (short)0 : (short)Math.Round(Math.Sqrt(Math.Abs((double)ub * ub + uc * uc - 2d * ub * uc * cos)));
			return new GetDataResult(new Data(Data.Tag.LongUnsigned, v));
		}

		private static GetDataResult VoltageAc(IEnumerable<GetDataResult> getDataResults)
		{
			var getDataResultsArray = getDataResults as GetDataResult[] ?? getDataResults.ToArray();
			var ua = getDataResultsArray[0].Value.LongUnsigned;
			var uc = getDataResultsArray[1].Value.LongUnsigned;
			double cos = Math.Cos(getDataResultsArray[2].Value.LongUnsigned * Math.PI / 180);
			short v = ((ua == 0) || (uc == 0)) ? (short)0 : (short)Math.Round(Math.Sqrt(Math.Abs((double)ua * ua + uc * uc - 2d * ua * uc * cos)));
			return new GetDataResult(new Data(Data.Tag.LongUnsigned, v));
		}
		
		/// <summary>
		/// The order of the source descriptors must match the array indices that the combining
		/// function reads.
		/// </summary>
		private readonly Dictionary<AttributeDescriptor, Info> _requestsMap1F = new Dictionary<AttributeDescriptor, Info>
			{
				{
					RegisterValue(1, 0, 9, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 1, 7, 0, 255),
							RegisterValue(1, 0, 2, 7, 0, 255),
							RegisterValue(1, 0, 3, 7, 0, 255),
							RegisterValue(1, 0, 4, 7, 0, 255)
						}.ToArray(),
						Power)
				}
			};

		/// <summary>
		/// The nine sources form three groups of three in the order Power3F expects. This table
		/// uses the same target key as the single-phase table, which selects a different source set
		/// and formula.
		/// </summary>
		private readonly Dictionary<AttributeDescriptor, Info> _requestsMap3F = new Dictionary<AttributeDescriptor, Info>
			{
				{
					RegisterValue(1, 0, 9, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 36, 7, 0, 255),
							RegisterValue(1, 0, 23, 7, 0, 255),
							RegisterValue(1, 0, 24, 7, 0, 255),
							RegisterValue(1, 0, 56, 7, 0, 255),
							RegisterValue(1, 0, 43, 7, 0, 255),
							RegisterValue(1, 0, 44, 7, 0, 255),
							RegisterValue(1, 0, 76, 7, 0, 255),
							RegisterValue(1, 0, 63, 7, 0, 255),
							RegisterValue(1, 0, 64, 7, 0, 255)
						}.ToArray(),
						Power3F)
				}
			};

		/// <summary>
		/// Power and CosF share the same source set per group, so one group of readings yields both
		/// apparent power and power factor. The voltage entries list their two voltage sources
		/// first, then one or two angle sources.
		/// </summary>
		private readonly Dictionary<AttributeDescriptor, Info> _requestsMapCommon = new Dictionary<AttributeDescriptor, Info>
			{
				{
					RegisterValue(1, 0, 29, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 21, 7, 0, 255),
							RegisterValue(1, 0, 22, 7, 0, 255),
							RegisterValue(1, 0, 23, 7, 0, 255),
							RegisterValue(1, 0, 24, 7, 0, 255)
						}.ToArray(),
						Power)
				},
				{
					RegisterValue(1, 0, 49, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 41, 7, 0, 255),
							RegisterValue(1, 0, 42, 7, 0, 255),
							RegisterValue(1, 0, 43, 7, 0, 255),
							RegisterValue(1, 0, 44, 7, 0, 255)
						}.ToArray(),
						Power)
				},
				{
					RegisterValue(1, 0, 69, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 61, 7, 0, 255),
							RegisterValue(1, 0, 62, 7, 0, 255),
							RegisterValue(1, 0, 63, 7, 0, 255),
							RegisterValue(1, 0, 64, 7, 0, 255)
						}.ToArray(),
						Power)
				},
				{
					RegisterValue(1, 0, 33, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 21, 7, 0, 255),
							RegisterValue(1, 0, 22, 7, 0, 255),
							RegisterValue(1, 0, 23, 7, 0, 255),
							RegisterValue(1, 0, 24, 7, 0, 255)
						}.ToArray(),
						CosF)
				},
				{
					RegisterValue(1, 0, 53, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 41, 7, 0, 255),
							RegisterValue(1, 0, 42, 7, 0, 255),
							RegisterValue(1, 0, 43, 7, 0, 255),
							RegisterValue(1, 0, 44, 7, 0, 255)
						}.ToArray(),
						CosF)
				},
				{
					RegisterValue(1, 0, 73, 7, 0, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 61, 7, 0, 255),
							RegisterValue(1, 0, 62, 7, 0, 255),
							RegisterValue(1, 0, 63, 7, 0, 255),
							RegisterValue(1, 0, 64, 7, 0, 255)
						}.ToArray(),
						CosF)
				},
				{
					RegisterValue(1, 0, 12, 7, 1, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 32, 7, 0, 255),
							RegisterValue(1, 0, 52, 7, 0, 255),
							RegisterValue(1, 0, 81, 7, 1, 255)
						}.ToArray(),
						VoltageAb)
				},
				{
					RegisterValue(1, 0, 12, 7, 2, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 52, 7, 0, 255),
							RegisterValue(1, 0, 72, 7, 0, 255),
							RegisterValue(1, 0, 81, 7, 1, 255),
							RegisterValue(1, 0, 81, 7, 2, 255)
						}.ToArray(),
						VoltageBc)
				},
				{
					RegisterValue(1, 0, 12, 7, 3, 255),
					new Info(new List<AttributeDescriptor>
						{
							RegisterValue(1, 0, 32, 7, 0, 255),
							RegisterValue(1, 0, 72, 7, 0, 255),
							RegisterValue(1, 0, 81, 7, 2, 255)
						}.ToArray(),
						VoltageAc)
				}
			};

		private ILog _logger;
		private IDevTypeRef _devTypeRef;

		/// <summary>
		/// Проверяем, является ли прибор учета трехфазным.
		/// </summary>
		/// <param name="deviceType">Тип прибора учета</param>
		/// <returns>true, если прибор учета трехфазный.</returns>
		private bool Is3FDevice(DevType deviceType)
		{
			// Asks the device-type library whether the configuration of this device type contains
			// the given Register object.
			return _devTypeRef.CheckCosemObject(deviceType, (ushort)InterfaceClass.Register, new[] { (byte)1, (byte)0, (byte)0x48, (byte)7, (byte)0, (byte)0xff });
		}
	}

	/// <summary>
	/// Pairs source descriptors with the function that reduces their read results to one value.
	/// Both fields are readonly, but the array they hold can still be modified.
	/// </summary>
	class Info
	{
		public Info(AttributeDescriptor[] attributes, Func<IEnumerable<GetDataResult>, GetDataResult> resultProcessor)
		{
			Attributes = attributes;
			ResultProcessor = resultProcessor;
		}

		public readonly AttributeDescriptor[] Attributes;
		public readonly Func<IEnumerable<GetDataResult>, GetDataResult> ResultProcessor;

	}

}
