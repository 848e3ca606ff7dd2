/*
 * Runs the binding, signature and upload forms from start to finish. Each test seeds the rows a
 * form depends on, signs a browser in, posts the form as URL-encoded or multipart data, and checks
 * both the script alert the page answers with and the rows or files it leaves. Alert rebuilds the
 * exact alert-and-redirect script the pages emit, so each assertion pins the message and the
 * return URL together. Sign reads a signature page first and posts back to the action its form
 * declares, following the same links a user would. NewBoundStudent and Png supply a signed-in
 * student and small solid-colour pictures.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace Tests
{
    /// <summary>Binding by ID card and mobile (Bind/UserBind's form, its SMS code), signing at PayFeeList's gate
    /// (Esignature/Index and ESList's forms) and the picture upload (My/StuUpLoad's form).</summary>
    public class BindUploadTests
    {
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private static string NewMobile()
        {
            // Masking the sign bit makes the hash non-negative before the remainder, e.g. a hash
            // of -5 becomes 2147483643, whose remainder 47483643 gives 13947483643; a random tail
            // keeps tests off each other's SMS rows.
            return "139" + (Guid.NewGuid().GetHashCode() & 0x7fffffff) % 100000000;
        }

        private static HttpResponseMessage Post(HttpClient browser, string path, Dictionary<string, string> form)
        {
            return browser.PostAsync(path, new FormUrlEncodedContent(form)).Result;
        }

        private static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Alert(string msg, string url)
        {
            // Matches the script text exactly, so a change of quoting or order in the page's
            // output fails every assertion built on it.
            return "<script>alert('" + msg + "');window.location.href='" + url + "';</script>";
        }

        private static HttpResponseMessage Bind(HttpClient browser, string openid, string type, string card, string mobile, string code)
        {
            // Posts the four fields of the bind form, with opID in the query naming the user being
            // bound.
            return Post(browser, "/Phone/Bind/SaveBind.aspx?opID=" + openid, new Dictionary<string, string> { { "userType", type }, { "cardId", card }, { "mobile", mobile }, { "vaildCode", code } });
        }

        [Fact]
        public void BindsAStudentByIdCardAndMobileWithTheSavedSmsCode()
        {
            string stu = NewId("S"), card = NewId("C"), mobile = NewMobile(), openid = NewId("o");
            // FCARDNO and 家长电话 hold the card and mobile that the bind form posts later.
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, 家长电话) values (@p0, '张三', @p1, @p2)", stu, card, mobile);
            var browser = Site.Browser();
            Site.SignIn(browser, openid);
            // The bind page points its SMS form at SendSMS for the same openid.
            Assert.Contains("SendSMS.aspx?opID=" + openid, Body(browser.GetAsync("/Phone/Bind/UserBind.aspx?opID=" + openid).Result));

            // the code is saved, its sending fails (the SMS host is out of reach) and that is recorded; a second
            // request within the interval is held back
            var form = new Dictionary<string, string> { { "mobile", mobile } };
            Assert.Contains(Alert("验证码发送失败，请稍后再试", "UserBind.aspx?opID=" + openid), Body(Post(browser, "/Phone/Bind/SendSMS.aspx?opID=" + openid, form)));
            Assert.Contains(Alert("验证码已发送，请稍后再试", "UserBind.aspx?opID=" + openid), Body(Post(browser, "/Phone/Bind/SendSMS.aspx?opID=" + openid, form)));
            // One row after two requests: the held-back request added none.
            Assert.Equal(1L, Site.Scalar("select count(*) from w_sms_vaild where mobile_phone = @p0", mobile));
            Assert.Equal("3", Site.Scalar("select state_id from w_sms_vaild where mobile_phone = @p0", mobile));
            // The code is read from the table, since no message reaches a phone.
            string code = (string)Site.Scalar("select vaild_code from w_sms_vaild where mobile_phone = @p0", mobile);

            var bound = Bind(browser, openid, "1", card, mobile, code);
            Assert.Equal(HttpStatusCode.Found, bound.StatusCode);
            // A successful bind redirects back to the bind page, which now routes the bound
            // student onward.
            Assert.Equal("/Phone/Bind/UserBind.aspx?opID=" + openid, bound.Headers.Location.OriginalString);
            Assert.Equal(stu, Site.Scalar("select user_id from w_user where user_type = 1 and open_id = @p0", openid));
            Assert.Equal(mobile, Site.Scalar("select user_tel from w_user_query where open_id = @p0", openid));
            // Following that redirect with the same browser leads to the student's default page.
            Assert.Equal("/Phone/StudentPay/Default.aspx?oi=" + openid, browser.GetAsync(bound.Headers.Location.OriginalString).Result.Headers.Location.OriginalString);
            // posting the form again goes on without a second binding
            Assert.Equal("/Phone/Bind/UserBind.aspx?opID=" + openid, Bind(browser, openid, "1", card, mobile, code).Headers.Location.OriginalString);
            Assert.Equal(1L, Site.Scalar("select count(*) from w_user where open_id = @p0", openid));
        }

        [Fact]
        public void BindFindsStaffAndRefusesAnEmptyFieldAWrongCodeAndNobody()
        {
            string card = NewId("C"), mobile = NewMobile(), openid = NewId("o"), back = "UserBind.aspx?opID=" + openid;
            // AUTOID takes the mobile number, so a staff binding stores the mobile as user_id.
            Site.Exec("insert into PRP_STUFF_INFO (AUTOID, STUFF_NAME, FTYPE, FCARDNO) values (@p0, '李老师', '新建', @p1)", mobile, card);
            // A code row is seeded directly, so no SMS request is needed; the bind is checked
            // against vaild_code 123456.
            Site.Exec("insert into w_sms_vaild (mobile_phone, send_date, vaild_code, state_id) values (@p0, localtimestamp, '123456', '3')", mobile);
            var browser = Site.Browser();
            Site.SignIn(browser, openid);

            // An empty card number is refused even with the right code.
            Assert.Contains(Alert("请输入身份证号和手机号码", back), Body(Bind(browser, openid, "3", "", mobile, "123456")));
            Assert.Contains(Alert("验证码不正确", back), Body(Bind(browser, openid, "3", card, mobile, "654321")));
            // a student's type does not find the staff member
            Assert.Contains(Alert("身份证号或手机号码不正确", back), Body(Bind(browser, openid, "1", card, mobile, "123456")));
            // None of the refusals wrote a binding.
            Assert.Equal(0L, Site.Scalar("select count(*) from w_user where open_id = @p0", openid));

            Assert.Equal(HttpStatusCode.Found, Bind(browser, openid, "3", card, mobile, "123456").StatusCode);
            Assert.Equal(mobile, Site.Scalar("select user_id from w_user where user_type = 3 and open_id = @p0", openid));
        }

        private static string NewBoundStudent(HttpClient browser)
        {
            string stu = NewId("S"), openid = NewId("o");
            Site.Exec("insert into TALVEBEX_CUST_STU (FTABLENAME, MC) values (@p0, '张三')", stu);
            // Binds directly in w_user, bypassing the bind form, then signs the browser in as that
            // openid.
            Site.Exec("insert into w_user (user_type, user_id, open_id) values (1, @p0, @p1)", stu, openid);
            Site.SignIn(browser, openid);
            return openid;
        }

        private static HttpResponseMessage Upload(HttpClient browser, string openid, byte[] picture)
        {
            var form = new MultipartFormDataContent();
            // With no picture the form goes without its pic part, which the page answers with its
            // choose-a-picture alert.
            if (picture != null)
                form.Add(new ByteArrayContent(picture), "pic", "a.png");
            return browser.PostAsync("/Phone/My/SaveUpLoad.aspx?oi=" + openid, form).Result;
        }

        private static byte[] Png(Color color)
        {
            // Draws a 40x40 picture of one colour and returns its PNG bytes; ToArray is read
            // before the stream is disposed.
            using (var bitmap = new Bitmap(40, 40))
            using (var g = Graphics.FromImage(bitmap))
            using (var stream = new MemoryStream())
            {
                g.Clear(color);
                bitmap.Save(stream, ImageFormat.Png);
                return stream.ToArray();
            }
        }

        /// <summary>Posts a signature form (Esignature/Index or ESList) as its user would: the page's hidden esType
        /// of the form at <paramref name="form"/>, the picture chosen or none.</summary>
        private static HttpResponseMessage Sign(HttpClient browser, string pageUrl, int form, byte[] picture)
        {
            string page = Body(browser.GetAsync(pageUrl).Result);
            // Each match is one form in page order: group 1 is its action and group 2 the digit of
            // its hidden esType, so index 0 is the first form on the page.
            var forms = System.Text.RegularExpressions.Regex.Matches(page, "action=\"([^\"]*)\">\\s*<p>[^<]*<input type=\"hidden\" name=\"esType\" value=\"(\\d)\"");
            var content = new MultipartFormDataContent { { new StringContent(forms[form].Groups[2].Value), "esType" } };
            if (picture != null)
                content.Add(new ByteArrayContent(picture), "pic", "sign.png");
            // The action is written HTML-encoded, & as &amp;, and relative, so it is decoded and
            // then resolved against the page's own URL.
            var action = new Uri(new Uri(Site.Url + pageUrl), WebUtility.HtmlDecode(forms[form].Groups[1].Value));
            return browser.PostAsync(action, content).Result;
        }

        [Fact]
        public void SignsAtPayFeeListsGateThenPaysAndTheContractStampsTheListsSignature()
        {
            var browser = Site.Browser();
            string openid = NewBoundStudent(browser);
            string stu = (string)Site.Scalar("select user_id from w_user where open_id = @p0", openid);
            // ORGNUM is set before the first visit; the pay page is then expected to send the
            // unsigned student to the signature gate instead of the fee list.
            Site.Exec("update TALVEBEX_CUST_STU set ORGNUM = '住宿' where FTABLENAME = @p0", stu);
            string pay = "/Phone/StudentPay/PayFeeList.aspx?oi=" + openid + "&term=2024";
            string gate = browser.GetAsync(pay).Result.Headers.Location.OriginalString;
            Assert.StartsWith("/Phone/Esignature/Index.aspx?", gate);

            // Without a picture the alert returns to Index with the gate's own query string.
            Assert.Contains(Alert("请选择签名图片", "Index.aspx" + gate.Substring(gate.IndexOf('?'))), Body(Sign(browser, gate, 0, null)));
            Assert.Contains(Alert("签名成功", pay), Body(Sign(browser, gate, 0, Png(Color.Blue))));
            // The gate's signature is saved as EsType 1.
            Assert.Equal(1L, Site.Scalar("select count(*) from w_esignature where StuID = @p0 and EsType = 1", stu));
            var paying = browser.GetAsync(pay).Result;
            Assert.Equal(HttpStatusCode.OK, paying.StatusCode);
            // Once signed, the same URL shows the fee list for the term passed in.
            Assert.Contains("学期：2024", Body(paying));

            // gate 2's list takes the parent's and the contract's signatures; signing again changes the picture only
            string list = "/Phone/Esignature/ESList.aspx?u=" + Uri.EscapeDataString(pay) + "&sId=" + stu;
            Assert.Contains(Alert("签名成功", pay), Body(Sign(browser, list, 0, Png(Color.Green))));
            Sign(browser, list, 1, Png(Color.Green));
            Sign(browser, list, 1, Png(Color.Red));
            // The ordered aggregate reads 2,3 only when each type has one row; a second row from
            // re-signing would show as 2,3,3.
            Assert.Equal("2,3", Site.Scalar("select string_agg(EsType::text, ',' order by EsType) from w_esignature where StuID = @p0 and EsType in (2, 3)", stu));

            // Drawing ESGH3 with p=9 writes 3-<student>-9.jpg with the stored contract signature
            // on it.
            Site.Browser().GetAsync("/Phone/Esignature/ESGH3.aspx?esType=3&p=9&sId=" + stu).Wait();
            using (var contract = new Bitmap(Path.Combine(Site.Root, "Upload/Img", "3-" + stu + "-9.jpg")))
            {
                // The last picture posted to form 1 was red, so a red pixel where the signature
                // lands shows the contract used the replaced picture, not the green one.
                Color spot = contract.GetPixel(600, 1030);
                Assert.True(spot.R > 200 && spot.G < 60 && spot.B < 60, "signature spot is " + spot);
            }
        }

        [Fact]
        public void UploadsAPictureThatNoSignatureCheckCounts()
        {
            var browser = Site.Browser();
            string openid = NewBoundStudent(browser);
            string stu = (string)Site.Scalar("select user_id from w_user where open_id = @p0", openid);
            Assert.Contains("SaveUpLoad.aspx?oi=" + openid, Body(browser.GetAsync("/Phone/My/StuUpLoad.aspx?oi=" + openid).Result));

            Assert.Contains(Alert("上传成功", "StuUpLoad.aspx?oi=" + openid), Body(Upload(browser, openid, Png(Color.Red))));
            string path = (string)Site.Scalar("select PicUrl from w_esignature where StuID = @p0 and EsType = 0", stu);
            // TrimStart drops the leading slash; otherwise Path.Combine would treat PicUrl as
            // rooted and discard Site.Root.
            Assert.True(File.Exists(Path.Combine(Site.Root, path.TrimStart('/'))));
            // The upload is the student's only w_esignature row, stored as EsType 0.
            Assert.Equal(1L, Site.Scalar("select count(*) from w_esignature where StuID = @p0", stu));
            // No file appeared under the contract signature's name.
            Assert.False(File.Exists(Path.Combine(Site.Root, "Upload/Img", "3-" + stu + ".png")));
        }

        [Fact]
        public void UploadRefusesNoFileAndOnePastTheLimit()
        {
            var browser = Site.Browser();
            string openid = NewBoundStudent(browser), back = "StuUpLoad.aspx?oi=" + openid;
            string stu = (string)Site.Scalar("select user_id from w_user where open_id = @p0", openid);
            Assert.Contains(Alert("请选择图片", back), Body(Upload(browser, openid, null)));

            int limit = int.Parse(Site.Setting("PicLimitNum"));
            for (int i = 0; i < limit; i++)
                Site.Exec("insert into w_esignature (StuID, EsType, PicUrl, CreateTime) values (@p0, 0, '/Upload/Img/x.png', localtimestamp)", stu);
            // Three bytes that form no image: the page refuses on the count.
            Assert.Contains(Alert("最多上传 " + limit + " 张图片", back), Body(Upload(browser, openid, new byte[] { 1, 2, 3 })));
            // Scalar returns a boxed long, so the limit is cast for the values to compare equal;
            // no row was added.
            Assert.Equal((long)limit, Site.Scalar("select count(*) from w_esignature where StuID = @p0", stu));
        }
    }
}
