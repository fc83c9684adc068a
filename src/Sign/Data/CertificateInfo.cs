/*
 * Holds the displayable fields of a signing certificate, copied from the signing library's
 * extended certificate info structure. CreateFrom is the tolerant way in: it returns null for a
 * structure the library left unfilled, while the protected constructor throws on one. ToText
 * renders only the subject part for display.
 */
using FenreNia.Utils;
using System;
using System.Linq;

namespace FenreNia.Sign.Data
{
	public class CertificateInfo
	{
		public string Subject { get; set; } = "";

		public string Issuer { get; set; } = "";

		public string SubjectCN { get; set; } = "";

		public string SubjectTitle { get; set; } = "";

		public string SubjectOrgUnit { get; set; } = "";

		public string SubjectOrg { get; set; } = "";

		public string TSPAccessInfo { get; set; } = "";

		public string OCSPAccessInfo { get; set; } = "";

		public DateTime? ValidUntil { get; set; }

		public CertificateInfo()
		{
		}

		protected CertificateInfo(IEUSignCP.EU_CERT_INFO_EX certInfo)
		{
			if(!certInfo.filled)
			{
				throw new ArgumentException(nameof(certInfo));
			}

			Subject = certInfo.subject;
			SubjectCN = certInfo.subjCN;
			SubjectTitle = certInfo.subjTitle;
			SubjectOrgUnit = certInfo.subjOrgUnit;
			SubjectOrg = certInfo.subjOrg;

			Issuer = certInfo.issuer;

			TSPAccessInfo = certInfo.TSPAccessInfo;
			OCSPAccessInfo = certInfo.OCSPAccessInfo;

			// Only the year, month and day of certEndTime are kept, so ValidUntil is midnight of
			// the end day. Out-of-range parts make the DateTime constructor throw.
			ValidUntil = new DateTime(
				certInfo.certEndTime.wYear,
				certInfo.certEndTime.wMonth,
				certInfo.certEndTime.wDay);
		}

		public string ToText()
		{
			// Skips null or empty values. With only the CN and the organisation set, the result is
			// two lines. Subject, issuer and access info are never included.
			return string.Join(Environment.NewLine,
				new[] { SubjectCN, SubjectTitle, SubjectOrgUnit, SubjectOrg }.Where(StringUtil.NotNullOrEmpty));
		}

		#region Static

		public static CertificateInfo CreateFrom(IEUSignCP.EU_CERT_INFO_EX certInfo)
		{
			if(certInfo.filled)
			{
				return new CertificateInfo(certInfo);
			}

			return null;
		}

		#endregion
	}
}
