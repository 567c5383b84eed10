// Stands in for the meter's image activation schedule, a COSEM single action schedule (class 22,
// 0.0.15.0.2.255): it holds the script (attribute 2), type (3) and execution times (4) it is set to.
using System.Linq;
using SelraNix;

namespace MeterStandIn
{
	/// <summary>
	/// Keeps the script and execution times that a client sets, after checking their shape, and
	/// logs them, but never runs the script at those times, unlike a meter's single action
	/// schedule, which executes it when one is reached.
	/// </summary>
	public sealed class ActivationSchedule : MeterObject
	{
		private Data _script = new Data(Data.Tag.Structure, new[] { new Data(Data.Tag.OctetString, new byte[6]), new Data(Data.Tag.LongUnsigned, 0) });
		private readonly Data _type = new Data(Data.Tag.Enum, 1);
		private Data _times = new Data(Data.Tag.Array, new Data[0]);

		public ActivationSchedule() : base(22, new byte[] { 0, 0, 15, 0, 2, 255 })
		{
		}

		public override GetDataResult Get(int client, sbyte attribute)
		{
			switch (attribute)
			{
				case 2: return new GetDataResult(_script);
				case 3: return new GetDataResult(_type);
				case 4: return new GetDataResult(_times);
				default: return base.Get(client, attribute);
			}
		}

		public override DataAccessResult Set(int client, sbyte attribute, Data value)
		{
			switch (attribute)
			{
				case 2:
					if (value.CosemTag != Data.Tag.Structure || value.Structure.Count != 2)
						return DataAccessResult.TypeUnmatched;
					_script = value;
					Program.Log("activation schedule script {0} selector {1}", string.Join(".", value.Structure[0].OctetString), value.Structure[1].LongUnsigned);
					return DataAccessResult.Success;
				case 4:
					if (value.CosemTag != Data.Tag.Array || !value.Array.All(e => e.CosemTag == Data.Tag.Structure && e.Structure.Count == 2
						&& e.Structure[0].CosemTag == Data.Tag.Time && e.Structure[1].CosemTag == Data.Tag.Date))
						return DataAccessResult.TypeUnmatched;
					_times = value;
					Program.Log("activation schedule execution time {0}", string.Join(", ", value.Array.Select(e => string.Format("{0:D4}-{1:D2}-{2:D2} {3:D2}:{4:D2}",
						e.Structure[1].Date.Year, e.Structure[1].Date.Month, e.Structure[1].Date.Day, e.Structure[0].Time.Hour, e.Structure[0].Time.Minute))));
					return DataAccessResult.Success;
				default:
					return attribute == 3 ? DataAccessResult.ReadWriteDenied : base.Set(client, attribute, value);
			}
		}
	}
}
