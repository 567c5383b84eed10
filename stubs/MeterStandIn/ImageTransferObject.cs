// Stands in for the meter's COSEM image transfer object (class 18, 0.0.44.0.0.255, Blue Book
// "Image transfer"): it keeps the blocks it is sent and computes every attribute and method result
// from them and from its block size setting. Verification and activation run in the background,
// and are found done when the status (attribute 6) is next read.
// Settings: ImageBlockSize (64).
using System;
using System.Linq;
using System.Security.Cryptography;
using SelraNix;

namespace MeterStandIn
{
	public sealed class ImageTransferObject : MeterObject
	{
		// image_transfer_status (attribute 6)
		private const byte NotInitiated = 0, TransferInitiated = 1, VerificationInitiated = 2, VerificationSuccessful = 3,
			VerificationFailed = 4, ActivationInitiated = 5, ActivationSuccessful = 6, ActivationFailed = 7;

		private readonly uint _blockSize;
		private bool _enabled = true;
		private byte _status = NotInitiated;
		private byte[] _identifier = new byte[0];
		private uint _size;
		private byte[][] _blocks = new byte[0][];

		public ImageTransferObject(Settings settings) : base(18, new byte[] { 0, 0, 44, 0, 0, 255 })
		{
			_blockSize = (uint)settings.Int("ImageBlockSize", 64);
		}

		public override GetDataResult Get(int client, sbyte attribute)
		{
			switch (attribute)
			{
				case 2: return new GetDataResult(new Data(Data.Tag.DoubleLongUnsigned, _blockSize));
				case 3: return new GetDataResult(new Data(Data.Tag.BitString, _blocks.Select(b => (byte)(b == null ? 0 : 1))));
				case 4: return new GetDataResult(new Data(Data.Tag.DoubleLongUnsigned, FirstMissingBlock()));
				case 5: return new GetDataResult(new Data(Data.Tag.Boolean, _enabled));
				case 6:
					if (_status == VerificationInitiated)
						Status(Complete() != null ? VerificationSuccessful : VerificationFailed);
					else if (_status == ActivationInitiated)
						Activate();
					return new GetDataResult(new Data(Data.Tag.Enum, _status));
				case 7: return new GetDataResult(ImageToActivateInfo());
				default: return base.Get(client, attribute);
			}
		}

		public override DataAccessResult Set(int client, sbyte attribute, Data value)
		{
			if (attribute != 5)
				return attribute == 2 || attribute == 3 || attribute == 4 || attribute == 6 || attribute == 7
					? DataAccessResult.ReadWriteDenied : base.Set(client, attribute, value);
			if (value.CosemTag != Data.Tag.Boolean)
				return DataAccessResult.TypeUnmatched;
			_enabled = value.Boolean;
			return DataAccessResult.Success;
		}

		public override ActionResponseWithOptionalData Action(int client, sbyte method, Data parameter)
		{
			return new ActionResponseWithOptionalData(_enabled ? Do(method, parameter) : ActionResult.OtherReason);
		}

		private ActionResult Do(sbyte method, Data parameter)
		{
			switch (method)
			{
				case 1: // image_transfer_initiate: structure { image_identifier, image_size }
					_identifier = parameter.Structure[0].OctetString.ToArray();
					_size = parameter.Structure[1].DoubleLongUnsigned;
					_blocks = new byte[(_size + _blockSize - 1) / _blockSize][];
					Program.Log("image transfer initiated: {0} bytes in {1} blocks, identifier {2}", _size, _blocks.Length, BitConverter.ToString(_identifier));
					Status(TransferInitiated);
					return ActionResult.Success;
				case 2: // image_block_transfer: structure { image_block_number, image_block_value }
					var number = parameter.Structure[0].DoubleLongUnsigned;
					var value = parameter.Structure[1].OctetString.ToArray();
					if (_status != TransferInitiated || number >= _blocks.Length || value.Length != (number + 1 < _blocks.Length ? _blockSize : _size - _blockSize * number))
						return ActionResult.OtherReason;
					_blocks[number] = value;
					return ActionResult.Success;
				case 3: // image_verify
					if (_status == VerificationSuccessful)
						return ActionResult.Success;
					if (_status != TransferInitiated && _status != VerificationFailed)
						return ActionResult.OtherReason;
					Status(VerificationInitiated);
					return ActionResult.TemporaryFailure;
				case 4: // image_activate, verifying first where that is not done
					if (_status == TransferInitiated)
						Status(Complete() != null ? VerificationSuccessful : VerificationFailed);
					if (_status != VerificationSuccessful)
						return ActionResult.OtherReason;
					Status(ActivationInitiated);
					return ActionResult.TemporaryFailure;
				default:
					return ActionResult.ObjectUndefined;
			}
		}

		private void Status(byte status)
		{
			_status = status;
			Program.Log("image transfer status {0}", status);
		}

		private uint FirstMissingBlock()
		{
			var i = Array.FindIndex(_blocks, b => b == null);
			return i < 0 ? (uint)_blocks.Length : (uint)i;
		}

		/// <summary>
		/// The whole image where every block is there, it has the size given at initiation and carries the
		/// identifier given there (16 bytes at offset 6); else null.
		/// </summary>
		private byte[] Complete()
		{
			if (_blocks.Any(b => b == null))
				return null;
			var image = _blocks.SelectMany(b => b).ToArray();
			// Checking the identifier at offset 6 is particular to this stub. The COSEM image
			// transfer class does not define how an image is laid out, so a real meter checks an
			// image in its own way.
			return image.Length == _size && image.Skip(6).Take(16).SequenceEqual(_identifier) ? image : null;
		}

		private void Activate()
		{
			var image = Complete();
			Status(image != null ? ActivationSuccessful : ActivationFailed);
			if (image != null)
				using (var md5 = MD5.Create())
					Program.Log("image activated: {0} bytes, MD5 {1}", image.Length, BitConverter.ToString(md5.ComputeHash(image)).Replace("-", ""));
		}

		/// <summary>
		/// image_to_activate_info: size, identification and signature (16 bytes at offsets 6 and 22) of the
		/// verified image; an empty array before.
		/// </summary>
		private Data ImageToActivateInfo()
		{
			var image = _status == VerificationSuccessful || _status >= ActivationInitiated ? Complete() : null;
			return new Data(Data.Tag.Array, image == null ? new Data[0] : new[]
			{
				new Data(Data.Tag.Structure, new[]
				{
					new Data(Data.Tag.DoubleLongUnsigned, (uint)image.Length),
					new Data(Data.Tag.OctetString, image.Skip(6).Take(16)),
					new Data(Data.Tag.OctetString, image.Skip(22).Take(16)),
				})
			});
		}
	}
}
