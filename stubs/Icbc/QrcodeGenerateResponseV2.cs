// Stand-in for the ICBC open-platform SDK (sdk_cop): the answer type a pay request names in execute<>; the
// stand-in client hands back the answer's text.
namespace sdk_cop
{
    public class QrcodeGenerateResponseV2
    {
    }
}
