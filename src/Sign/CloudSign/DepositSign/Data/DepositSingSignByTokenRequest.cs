/*
 * Request body for signing by token: a password and file data, with sign type 16 and data
 * appending on by default.
 */
namespace FenreNia.Sign.CloudSign.DepositSign.Data
{
    public class DepositSingSignByTokenRequest
    {
        public string Password { get; set; }

        public string FileData { get; set; } 

        public int SignType { get; set; } = 16;

        public bool AppendData { get; set; } = true;
    }
}
