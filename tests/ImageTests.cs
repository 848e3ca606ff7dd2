/*
 * Checks the pages that draw text onto template images by measuring ink. Ink counts dark, opaque
 * pixels; each blank template must count zero and each image a page saves must count more, so any
 * ink found was drawn by the page. Every test seeds a student whose columns carry the values the
 * images print, loads the drawing page, and finds the saved file's path in the HTML. It then
 * fetches the same file through the page's t parameter and compares the bytes with the file on
 * disk. Redirects are read through Location, which undoes the Latin-1 reading, so info messages
 * compare as Chinese text.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml.Linq;
using Xunit;

namespace Tests
{
    /// <summary>The pages that draw images: receipts (PayBillDownload), e-signature contracts (Esignature/*), the
    /// admission notice (My/Notification) and the picture upload page (My/StuUpLoad).</summary>
    public class ImageTests
    {
        private static string NewId(string prefix)
        {
            return prefix + Guid.NewGuid().ToString("N").Substring(0, 16);
        }

        private static string Body(HttpResponseMessage response)
        {
            return response.Content.ReadAsStringAsync().Result;
        }

        private static string Location(HttpResponseMessage response)
        {
            // A 302 is required, so a page that renders instead of redirecting fails here.
            Assert.Equal(HttpStatusCode.Found, response.StatusCode);
            // the pages redirect with the Chinese text of info as raw UTF-8 bytes, which HttpClient reads as Latin-1
            return Encoding.UTF8.GetString(Encoding.GetEncoding("ISO-8859-1").GetBytes(response.Headers.Location.OriginalString));
        }

        /// <summary>A student with the values the contracts print, bound to a new openid.</summary>
        private static Tuple<string, string> NewStudent()
        {
            string id = NewId("S"), openid = NewId("o");
            // Gives the pages a school name if none is stored.
            Site.Exec("insert into PRP_SYS_PARA (SOFTUSEDW) select '测试学院' where not exists (select 1 from PRP_SYS_PARA)");
            Site.Exec(@"insert into TALVEBEX_CUST_STU (FTABLENAME, MC, FCARDNO, FSEX, FSTUMC, FAREABANK, FMEMO, 出生日期, 学生电话,
                监护人姓名, 与学生关系, 家长电话, 家庭地址, 合计大写, 合计小写, 项目, 招生老师, 课时费, 培训资料费, 其他费用)
                values (@p0, '张三', '510100200001011234', '男', '2024级', '本科', '无', '2000-01-01', '13800000001', '张父', '父子',
                '13900000001', '成都市一环路1号', '壹仟伍佰元整', 1500, '计算机应用', '李老师', 1000, 300, 200)", id);
            // user_ids holds the student itself, so the student is both this openid's current
            // student and in its list.
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p0)", id, openid);
            // Item1 is the student number and Item2 the openid bound to it.
            return Tuple.Create(id, openid);
        }

        /// <summary>Pixels of the image (within area, if given) that are not near white: text drawn on a blank template.</summary>
        private static int Ink(string path, Rectangle? area = null)
        {
            using (var image = new Bitmap(path))
            {
                // Without an area the whole image is scanned.
                Rectangle box = area ?? new Rectangle(0, 0, image.Width, image.Height);
                // Locking as 32bpp ARGB gives four bytes per pixel, in blue, green, red, alpha
                // order, whatever the file's own format.
                BitmapData data = image.LockBits(box, ImageLockMode.ReadOnly, PixelFormat.Format32bppArgb);
                // Stride is the byte length of one row and may exceed the width times 4, so both
                // the buffer size and the index use it.
                var bytes = new byte[data.Stride * box.Height];
                Marshal.Copy(data.Scan0, bytes, 0, bytes.Length);
                image.UnlockBits(data);
                int ink = 0;
                for (int y = 0; y < box.Height; y++)
                    for (int x = 0; x < box.Width; x++)
                    {
                        int i = y * data.Stride + x * 4;
                        // A pixel counts when it is not fully transparent and its darkest channel
                        // is under 160: (150, 250, 250) counts, while a light grey (200, 200, 200)
                        // does not.
                        if (bytes[i + 3] > 0 && Math.Min(bytes[i], Math.Min(bytes[i + 1], bytes[i + 2])) < 160) ink++;
                    }
                return ink;
            }
        }

        [Fact]
        public void ReceiptSignsItsStudentInDrawsOneImageAPageOfLinesAndDownloads()
        {
            var student = NewStudent();
            // The order has MARKETID set and FCHECKERID null; returning ID gives back the new
            // order's key.
            int id = Convert.ToInt32(Site.Scalar(@"insert into SCHOOL_SKFREE (MARKETBH, MARKETID, ITEMBH, FDEBITTOTAL, FCHECKERID)
                values (@p0, '2024-2025-1', @p1, 1600, null) returning ID", NewId("M"), student.Item1));
            int rows = int.Parse(Site.Setting("BillRowNum"));
            // Writes BillRowNum + 1 lines, e.g. 11 when BillRowNum is 10, one more than the
            // setting, so the receipt is expected to run onto a second image.
            for (int i = 0; i <= rows; i++)
                Site.Exec("insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FMONEY) values (@p0, @p1, 100)", id, "费用" + i);
            // The key travels as Base64 of its UTF-8 bytes, escaped for the query string.
            string bsKey = Uri.EscapeDataString(Convert.ToBase64String(Encoding.UTF8.GetBytes(Site.Setting("OrderQueryKey"))));
            string url = "/Phone/StudentPay/PayBillDownload.aspx?no=" + id;

            // Without bsKey the page sends a fresh browser to the sign-in.
            Assert.Equal("/phone/default.aspx", Location(Site.Browser().GetAsync(url).Result));
            string page = Body(Site.Browser().GetAsync(url + "&bsKey=" + bsKey).Result);
            string template = Path.Combine(Site.Root, "images/sj.jpg");
            // The blank template has no ink, so ink in a saved receipt was drawn.
            Assert.Equal(0, Ink(template));
            foreach (string file in new[] { student.Item1 + "-1.jpg", student.Item1 + "-2.jpg" })
            {
                Assert.Contains("/images/bill/" + file, page);
                string saved = Path.Combine(Site.Root, "images/bill", file);
                Assert.True(Ink(saved) > 0);
                var download = Site.Browser().GetAsync(url + "&t=" + file).Result;
                // The t download returns the saved file byte for byte.
                Assert.Equal(File.ReadAllBytes(saved), download.Content.ReadAsByteArrayAsync().Result);
            }
            // Two images hold the lines written, so no third is made.
            Assert.False(File.Exists(Path.Combine(Site.Root, "images/bill", student.Item1 + "-3.jpg")));

            // a name outside images/bill gets nothing of that file
            var outside = Site.Browser().GetAsync(url + "&t=" + Uri.EscapeDataString("../../Web.config")).Result;
            Assert.NotEqual(HttpStatusCode.OK, outside.StatusCode);
            // appSettings would appear in the body if the config file's text were returned.
            Assert.DoesNotContain("appSettings", Body(outside));

            // an order still waiting for its payment has no receipt
            var unpaid = NewStudent();
            int waiting = Convert.ToInt32(Site.Scalar("insert into SCHOOL_SKFREE (MARKETBH, ITEMBH, FDEBITTOTAL) values (@p0, @p1, 100) returning ID", NewId("M"), unpaid.Item1));
            Site.Exec("insert into SCHOOL_SKFREEENTRY (PARID, ITEMMC, FMONEY) values (@p0, '学费', 100)", waiting);
            // This order has no MARKETID, and its page lists no receipt image.
            Assert.DoesNotContain("/images/bill/", Body(Site.Browser().GetAsync("/Phone/StudentPay/PayBillDownload.aspx?no=" + waiting + "&bsKey=" + bsKey).Result));
        }

        [Fact]
        public void ContractPagesDrawTheStudentOnTheirTemplatesAndDownload()
        {
            var student = NewStudent();
            string sId = student.Item1;
            var browser = Site.Browser();
            Site.SignIn(browser, student.Item2);
            // Each tuple is page, esType and template name; the saved file is
            // esType-student-index.jpg, e.g. 3-S…-2.jpg for ESGH2 at index 2.
            var pages = new[] { Tuple.Create("ES1", "2", "ashq1"), Tuple.Create("ESGH0", "3", "gh0"), Tuple.Create("ESGH2", "3", "gh2"), Tuple.Create("ESGH3", "3", "gh3") };
            for (int p = 0; p < pages.Length; p++)
            {
                string name = pages[p].Item1, esType = pages[p].Item2, file = esType + "-" + sId + "-" + p + ".jpg";
                string page = Body(browser.GetAsync("/Phone/Esignature/" + name + ".aspx?esType=" + esType + "&p=" + p + "&sId=" + sId).Result);
                Assert.Contains("/Upload/Img/" + file, page);
                // Each template is blank before drawing.
                Assert.Equal(0, Ink(Path.Combine(Site.Root, "images/es", pages[p].Item3 + ".png")));
                string saved = Path.Combine(Site.Root, "Upload/Img", file);
                Assert.True(Ink(saved) > 0, name + " drew nothing");
                // The t download from the same page returns the saved bytes.
                Assert.Equal(File.ReadAllBytes(saved), browser.GetAsync("/Phone/Esignature/" + name + ".aspx?t=" + file).Result.Content.ReadAsByteArrayAsync().Result);
            }
            // ES1 for a student of another user, drawn or downloaded: back to the sign-in
            var other = Site.Browser();
            Site.SignIn(other, NewStudent().Item2);
            Assert.Equal("/phone/default.aspx", Location(other.GetAsync("/Phone/Esignature/ES1.aspx?esType=2&p=0&sId=" + sId).Result));
            Assert.Equal("/phone/default.aspx", Location(other.GetAsync("/Phone/Esignature/ES1.aspx?t=2-" + sId + "-0.jpg").Result));

            // ES1 prints the student's fee totals where ES.xml puts them
            XElement layout = XElement.Load(Path.Combine(Site.Root, "XmlSet/ES.xml")).Elements().First(e => (string)e.Element("ID") == "2");
            // A 150 by 20 box from the totals' top-left corner is where their digits must land.
            var totals = new Rectangle((int)layout.Element("DxCountFeeX"), (int)layout.Element("DxCountFeeY"), 150, 20);
            Assert.True(Ink(Path.Combine(Site.Root, "Upload/Img", "2-" + sId + "-0.jpg"), totals) > 0, "ES1 drew no totals");

            string err = "/Phone/Esignature/Err.aspx?info=";
            // A missing esType, p or sId, and an unknown sId, each redirect to Err with its own
            // info text.
            Assert.Equal(err + "分类参数为空", Location(Site.Browser().GetAsync("/Phone/Esignature/ESGH3.aspx?p=1&sId=" + sId).Result));
            Assert.Equal(err + "分页参数为空", Location(Site.Browser().GetAsync("/Phone/Esignature/ES1.aspx?esType=2&sId=" + sId).Result));
            Assert.Equal(err + "注册参数为空", Location(Site.Browser().GetAsync("/Phone/Esignature/ESGH0.aspx?esType=3&p=1").Result));
            Assert.Equal(err + "没找到注册号", Location(Site.Browser().GetAsync("/Phone/Esignature/ESGH2.aspx?esType=3&p=1&sId=" + NewId("X")).Result));
            Assert.Equal(err + "注册参数为空", Location(Site.Browser().GetAsync("/Phone/Esignature/ESList.aspx").Result));
            // Err shows info back inside a paragraph.
            Assert.Contains("<p>没找到注册号</p>", Body(Site.Browser().GetAsync(err + Uri.EscapeDataString("没找到注册号")).Result));
            string list = Body(Site.Browser().GetAsync("/Phone/Esignature/ESList.aspx?sId=" + sId).Result);
            // The list's links are HTML-encoded, & as &amp;, and carry their own p values: 0, 2
            // and 1.
            foreach (string link in new[] { "ESGH0.aspx?esType=3&amp;p=0", "ESGH2.aspx?esType=3&amp;p=2", "ESGH3.aspx?esType=3&amp;p=1" })
                Assert.Contains(link + "&amp;sId=" + sId, list);
        }

        [Fact]
        public void SignatureHeaderShowsTheSignedInStudent()
        {
            var student = NewStudent();
            var browser = Site.Browser();
            Site.SignIn(browser, student.Item2);
            string page = Body(browser.GetAsync("/Phone/Esignature/Index.aspx?oi=" + student.Item2).Result);
            // When signed in, Index heads the page with the student's name and sex and links to
            // that student's ESList.
            Assert.Contains("姓名：张三 性别：男", page);
            Assert.Contains("ESList.aspx?sId=" + student.Item1, page);
            // A browser with no session is sent to the sign-in.
            Assert.Equal("/phone/default.aspx", Location(Site.Browser().GetAsync("/Phone/Esignature/Index.aspx?oi=" + student.Item2).Result));

            // ES answers even a fresh browser with the student's card number; it takes stuId
            // rather than sId.
            Assert.Contains("身份证号：510100200001011234", Body(Site.Browser().GetAsync("/Phone/Esignature/ES.aspx?esType=1&p=1&stuId=" + student.Item1).Result));
            Assert.Equal("/Phone/Esignature/Err.aspx?info=分类参数为空", Location(Site.Browser().GetAsync("/Phone/Esignature/ES.aspx?p=1&stuId=" + student.Item1).Result));
        }

        [Fact]
        public void AdmissionNoticeIsDrawnFromItsCreateTimeOn()
        {
            string sId = NewId("S"), later = NewId("S");
            // The first notice's CreateTime is a day past; the second's lies a day ahead.
            Site.Exec("insert into Notification (StuId, Name, Level2, BegTime, EndTime, CreateTime) values (@p0, '张三', '计算机应用', '2024-09-01', '2024-09-05', now() - interval '1 day')", sId);
            Site.Exec("insert into Notification (StuId, Name, BegTime, EndTime, CreateTime) values (@p0, '李四', now(), now(), now() + interval '1 day')", later);
            string file = Site.Setting("tzsType") + "-" + sId + ".jpg", unknown = NewId("X"), openid = NewId("o");
            // user_ids holds all three students, so each request below is for a student of the
            // signed-in user.
            Site.Exec("insert into w_user (user_type, user_id, open_id, user_ids) values (1, @p0, @p1, @p2)", sId, openid, sId + "," + later + "," + unknown);
            var browser = Site.Browser();
            Site.SignIn(browser, openid);

            // The saved name is the tzsType setting, a dash and the student number.
            Assert.Contains("/images/tzs/" + file, Body(browser.GetAsync("/Phone/My/Notification.aspx?sId=" + sId).Result));
            // The notice template has no ink.
            Assert.Equal(0, Ink(Path.Combine(Site.Root, "images/OK示例学院甲录取通知书.jpg")));
            string saved = Path.Combine(Site.Root, "images/tzs", file);
            Assert.True(Ink(saved) > 0);
            Assert.Equal(File.ReadAllBytes(saved), browser.GetAsync("/Phone/My/Notification.aspx?t=" + file).Result.Content.ReadAsByteArrayAsync().Result);
            // the notice of a student of another user, drawn or downloaded: back to the sign-in
            var other = Site.Browser();
            Site.SignIn(other, NewStudent().Item2);
            Assert.Equal("/phone/default.aspx", Location(other.GetAsync("/Phone/My/Notification.aspx?sId=" + sId).Result));
            Assert.Equal("/phone/default.aspx", Location(other.GetAsync("/Phone/My/Notification.aspx?t=" + file).Result));

            // A notice whose CreateTime is still ahead is not drawn: the error page gets an empty
            // info and no file is written.
            Assert.Equal("/Phone/My/Notification_Err.aspx?info=", Location(browser.GetAsync("/Phone/My/Notification.aspx?sId=" + later).Result));
            Assert.False(File.Exists(Path.Combine(Site.Root, "images/tzs", Site.Setting("tzsType") + "-" + later + ".jpg")));
            // A listed student with no Notification row gets the not-found text.
            Assert.Equal("/Phone/My/Notification_Err.aspx?info=没找到注册号", Location(browser.GetAsync("/Phone/My/Notification.aspx?sId=" + unknown).Result));
        }

        [Fact]
        public void UploadPageShowsTheLimitToItsUser()
        {
            var student = NewStudent();
            var browser = Site.Browser();
            Site.SignIn(browser, student.Item2);
            // The limit shown is the PicLimitNum setting.
            Assert.Contains("最多上传 " + Site.Setting("PicLimitNum") + " 张图片", Body(browser.GetAsync("/Phone/My/StuUpLoad.aspx?oi=" + student.Item2).Result));
            // An openid other than the session's is sent to the sign-in.
            Assert.Equal("/phone/default.aspx", Location(browser.GetAsync("/Phone/My/StuUpLoad.aspx?oi=" + NewId("o")).Result));
        }
    }
}
