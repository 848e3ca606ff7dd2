// Stand-in for the ICBC open-platform SDK (sdk_cop): the signature type the program names.
namespace sdk_cop
{
    public static class IcbcConstants
    {
        public const string SIGN_TYPE_RSA2 = "RSA2";
    }
}
