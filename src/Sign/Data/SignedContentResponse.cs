/*
 * Outcome of one signing operation, built from the integration layer's operation results. Log text
 * leaves out the signature bytes.
 */
using FenreNia.Integration.OperationResult;
using FenreNia.Utils;
using System;

namespace FenreNia.Sign.Data
{
	public class SignedContentResponse
	{
		public bool IsSuccess { get; set; }

		public string StatusMessage { get; set; }

		public byte[] SignedData { set; get; }

		public override string ToString() => SignedContentResponseUtil.ToLogString(this, showSignedData: false);

		/// <summary>
		/// Accepts only failed results; a successful one throws InvalidOperationException.
		/// SignedData stays null.
		/// </summary>
		public static SignedContentResponse FromError(OperationResultBase result)
		{
			if (result == null)
			{
				throw new ArgumentNullException(nameof(result));
			}

			if (result.IsSuccessful)
			{
				throw new InvalidOperationException();
			}

			return new SignedContentResponse
			{
				IsSuccess = result.IsSuccessful,
				StatusMessage = result.StatusMessage
			};
		}

		/// <summary>
		/// Copies the outcome as it is. A failed result therefore gives IsSuccess false, with
		/// whatever Value that result holds.
		/// </summary>
		public static SignedContentResponse From(OperationResultScalar<byte[]> result)
		{
			if (result == null)
			{
				throw new ArgumentNullException(nameof(result));
			}

			return new SignedContentResponse
			{
				IsSuccess = result.IsSuccessful,
				StatusMessage = result.StatusMessage,
				SignedData = result.Value
			};
		}
	}
}
