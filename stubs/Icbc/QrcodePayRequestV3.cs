// Stand-in for the ICBC open-platform SDK (sdk_cop): a pay request, its gateway address and its business content.
using sdk_cop.Model;

namespace sdk_cop
{
    public class QrcodePayRequestV3
    {
        private string serviceUrl;
        private IcbcCardPayModel bizContent;

        public void setServiceUrl(string serviceUrl)
        {
            this.serviceUrl = serviceUrl;
        }

        public string getServiceUrl()
        {
            return serviceUrl;
        }

        public void setBizContent(IcbcCardPayModel bizContent)
        {
            this.bizContent = bizContent;
        }

        public IcbcCardPayModel getBizContent()
        {
            return bizContent;
        }
    }
}
