using FenreNia.Sign.CloudSign.DepositSign.Data.Common;

namespace FenreNia.Sign.CloudSign.DepositSign.Data.OperationRelease
{
	/// <summary>
	/// Ответ на запрос освобождения.
	/// </summary>
	internal sealed class DepositSignReleaseOperationResponse : DepositSignResponseBase { }
}
