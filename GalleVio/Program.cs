using System;

namespace GalleVio
{
    class Program
    {
        //商户私钥
        public const string RSA_PRIVATE_KEY = "YOUR_RSA_PRIVATE_KEY";
        //支付平台公钥
        public const string RSA_PUBLIC_KEY = "MIIBIjANBgkqhkiG9w0BAQEFAAOCAQ8AMIIBCgKCAQEAkEK2NhgKHBG14zzBMcbkojrL9ft6DkL3b9CMi6ofPSRTO0yt8131Z7NB9NMwSbi2XVP4BAlV0/PM+hAYWyP3h78AKmSAXD3zZSrdDXSJ8Vpsd+9oTjnEb1QQxldQQm9YXzIc8kUMbn4pGhRd0/4/S+3+vI3J8mRHqXe4pWKd5daiQIx8bP4UsQVmqqQBEK3uuuV4EZlMfJ2/H5zcvx4vGSYQwr+WvmHHAAvmH3h9J3UJCtpX8b02MWD/n5tBYlB8uvMA8rE4sYJx15qmmKnKyjqGNtwax4zLe+G++M9JCe3JVEQvvJ56cyPiDQZoymRXp5watuaakoUAiVIMEZsXiwIDAQAB";

        static void Main(string[] args)
        {
            // The exact characters of data are what get signed and verified, so changing the sample
            // changes every signature.
            string data = "{'sys_id' : 'test'}";
            string signature = RsaUtils.sign(RSA_PRIVATE_KEY, data, "SHA256");
            Console.WriteLine("sign=" + signature);
            // signature is replaced with a fixed signature, so the check below tests that value, not the
            // one just printed.
            signature = "fMo4wMkNi/pVs18y3W1ZoZ1jZ3qPpzxUFE3iC1A4f0hbW5h+RioyitbwTNL04HFHg1pkvHMKcklmOZjLYp2oI4xQxNXsCHW2G8Mhmk6dO65BXW3oqpcM2PyvYRWy292V1TCc0CIHkuvEdnbj9G7c9a9YbjAGBMd/UUscnV/QEqohFJ0ZqHFeUPz3JvQdIo8S8jMzpKTIBXbS1MxuM0meGgVa104eDKq9hSy3aNRCkQJ+eaKbfVylr5lpupGFhAJfyOFG2gRuPm37uGa3ruLO1giIQlP0BAU6v/tUk1g1tJxNb37bLLXtSIV5xwxYWNiaZnJpkvTFFrLLZHZagS2rxg==";
            bool isValid = RsaUtils.verfySign(RSA_PUBLIC_KEY, signature, data, "SHA256", "UTF-8");
            Console.WriteLine("isValid=" + isValid.ToString());
        }
    }
}
