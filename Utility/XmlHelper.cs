/*
 * Reads and writes INI-format files through the Windows kernel32 profile functions, so it runs
 * only on Windows, and each file name is appended to the application root directory. GetAllSection
 * lists section names, GetNodeAllChidren lists a section's key=value lines, Read fetches one key
 * with optional comma splitting, and IniWriteValue writes one key. SetDisplayName calls Read on a
 * field configuration file to map property names to labels, and CreateQrcodeFile writes a template
 * file. Apart from the root path no state is kept, so the calls need no particular order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Reflection;
using System.IO;
using System.Web;
using System.Text;
using System.Runtime.InteropServices;

namespace Utility
{
    public class XmlHelper
    {
        /// <summary>
        /// Every method appends the caller's file name to this root path directly, with no
        /// separator added.
        /// </summary>
        private static readonly string path = HttpRuntime.AppDomainAppPath;

        /// <summary>
        /// 内部使用写配置文件的方法
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="val"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern int WritePrivateProfileString(string section, string key, string val, string filePath);

        /// <summary>
        /// 内部使用方法
        /// </summary>
        /// <param name="section"></param>
        /// <param name="key"></param>
        /// <param name="def"></param>
        /// <param name="retVal"></param>
        /// <param name="size"></param>
        /// <param name="filePath"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        [DllImport("kernel32")]
        static extern int GetPrivateProfileInt(
      string lpApplicationName,  //   要   获得值   的   名称
      string lpKeyName,  // 要   获得值   的   名称
      int nDefault,  // 缺省值
      string lpFileName  //   初始化   文件   的   名称
      );//读取   ini   文件   


        /// <summary>
        /// 内部方法
        /// </summary>
        /// <param name="lpReturnedString"></param>
        /// <param name="nSize"></param>
        /// <param name="lpFileName"></param>
        /// <returns></returns>
        [DllImport("kernel32.dll")]
        static extern int GetPrivateProfileSectionNames(byte[] lpszReturnBuffer, int nSize, string lpFileName);
        [DllImport("KERNEL32.DLL ")]

        static extern int GetPrivateProfileSection(
          string lpAppName,
                byte[] lpReturnedString,
          int nSize,
          string filePath
          );

        #region   读取每行带=的内容  
        public static string[] GetAllSection(string fileName)
        {
            int mycount = 0;
            // The imports set no CharSet, so strings are marshaled as ANSI text into this
            // 32767-byte buffer.
            byte[] mybyte = new byte[32767];

            // The function returns the number of bytes copied. The names arrive separated by null
            // bytes, with an extra null at the end.
            int i = GetPrivateProfileSectionNames(mybyte, mybyte.Length, path + fileName);
            if (i < 1)
            {
                // Returns null, not an empty array, when the file has no sections or cannot be
                // read.
                return null;
            }
            // Trailing zero bytes split into empty entries after the last name. The loop counts
            // names up to the first empty entry, and only those are copied.
            string[] myArray = System.Text.Encoding.Default.GetString(mybyte).Split('\0');

            foreach (string item in myArray)
            {
                if (string.IsNullOrEmpty(item))
                {
                    break;
                }
                mycount++;
            }
            string[] newArray = new string[mycount];
            Array.Copy(myArray, newArray, mycount);

            return newArray;

        }


        /// <summary>
        /// 读取节点下所有包含=的值
        /// </summary>
        /// <param name="section"></param>
        /// <param name="fileName"></param>
        /// <param name="type">编码0=utfs,1=gb2313</param>
        /// <returns></returns>
        public static List<string> GetNodeAllChidren(string section, string fileName, int type = 0)
        {
            fileName = path + fileName;
            List<string> mylist = new List<string>();
            byte[] mybyte = new byte[32767];
            if (File.Exists(fileName))
            {
                int i = GetPrivateProfileSection(section, mybyte, mybyte.Length, fileName);
                // Type 0 decodes the bytes as UTF-8; any other value uses the system default ANSI
                // code page.
                string mystr = type == 0 ? Encoding.UTF8.GetString(mybyte) : Encoding.Default.GetString(mybyte);

                if (i > 0)
                {
                    // Trimming removes the trailing nulls, and each remaining entry is one
                    // key=value line.
                    string[] mystrarr = mystr.Trim('\0').Split('\0');

                    foreach (string item in mystrarr)
                    {
                        if (item != string.Empty)
                        {
                            mylist.Add(item);
                        }

                    }
                }
            }
            // Returns an empty list when the file is missing or the section is empty.
            return mylist;
        }
        #endregion


        /// <summary>  
        /// 读取指定的Section的指定的Key的内容  
        /// </summary>  
        /// <param name="Section"></param>  
        /// <param name="Key"></param>  
        /// <returns></returns>  
        public static string Read(string Section, string Key, string fileName, int type = 0)
        {
            fileName = path + fileName;
            // 每次从ini中读取多少字节  
            StringBuilder temp = new StringBuilder(500);

            // When the file is missing, the buffer stays empty and the result is "", the same as
            // for a missing key. For a stored value "a.jpg,2", type 1 gives "a.jpg", type 2 gives
            // "2" and type 0 gives the whole text.
            if (File.Exists(fileName))
            {

                // at last, temp is the value of the key strcontent -> dest   
                GetPrivateProfileString(Section, Key, "", temp, 500, fileName);
            }


            //读取固定格式2
            //例如键=alipay_Public/202005-3660148032716247040_10_01.jpg,2

            //1=读取逗号前面,2=读取逗号后面部份
            string str = temp.ToString();

            if (!string.IsNullOrEmpty(str))
            {
                // type 1 keeps the text before the first comma, type 2 the text after it; with
                // no comma both keep the whole value.
                if (type == 1) { str = str.Split(',')[0]; }
                else if (type == 2) { str = str.Substring(str.IndexOf(",") + 1); }
            }
            return str;
        }
        /// <summary>
        /// 写数据
        /// </summary>
        /// <param name="Section"></param>
        /// <param name="Key"></param>
        /// <param name="Value"></param>
        /// <returns></returns>
        public static string IniWriteValue(string Secton, string Key, string Value, string fileName)
        {
            // kernel32 returns nonzero on success and zero on failure; that number is returned as
            // text.
            long i = WritePrivateProfileString(Secton, Key, Value, path + fileName);
            return i.ToString();
        }



        /// <summary>
        /// 取ID字段=显示中文
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="remove">移除的字段</param>
        /// <returns></returns>
        public static Dictionary<string, object> SetDisplayName<T>(string remove)
        {
            //临时存取值
            Dictionary<string, object> dic = new Dictionary<string, object>();
            foreach (PropertyInfo myProperty in typeof(T).GetProperties())
            {
                if (myProperty.Name != remove)
                {
                    // Each key in section "field" is expected to hold label,flag. For example,
                    // "Label,True" adds Label, while "Label,False" or a missing key (which reads
                    // as "") is skipped. The comparison with "True" is case-sensitive.
                    string str = XmlHelper.Read("field", myProperty.Name, "FieIdConfig.ini");//取ini文件
                    if (str.Substring(str.IndexOf(",") + 1) == "True")//是否显示
                    {
                        // The dictionary follows GetProperties order, which reflection does not
                        // guarantee.
                        dic.Add(myProperty.Name, str.Substring(0, str.IndexOf(",")));//取逗号左边内容
                    }

                }

            }
            return dic;
        }

        /// <summary>
        /// 创建 配置文件
        /// </summary>
        /// <param name="flpath"></param>
        /// <returns></returns>
        public static string CreateQrcodeFile(string flpath)
        {
            //不要改动中括号及里面的内容--在中括号下面配置
            string info = "********************提示********************\r\n" +
                "--不要改动中括号及里面的内容\r\n" +
                "--在中括号下面配置,配置有格式如下两种(配置完一条记得换行)：\r\n" +
                "--1.根据连接生成：配置描述,如: (使用微信扫一扫) = https//:baidu.com,1\r\n" +
                "--2.根据连接生成：配置描述,如: (使用支付宝扫一扫) = BYKJQR.Png,2\r\n" +
                "--配置最后面的(1)代表该条配置需要自动生成二维码、(2)表示为二维码图片不需要生成\r\n" +
                "--二维码图片需要放在当前项目的文件夹/Upload/QrCode/如果没有这个文件夹先手动创建\r\n" +
                "--最后面的1或者2前面使用英文逗号隔开\r\n" +
                "\r\n" +
                "[qrdatas]";
            try
            {
                //拼接文件路径
                flpath = path + flpath;
                // FileMode.Create truncates an existing file, so any earlier entries are lost. The
                // file ends with an empty [qrdatas] section for new entries.
                using (FileStream fl = new FileStream(flpath, FileMode.Create, FileAccess.ReadWrite))
                {
                    StreamWriter ss = new StreamWriter(fl);
                    //覆盖原内容
                    ss.WriteLine(info);
                    ss.Close();
                    fl.Close();
                    // Success also returns a notice string, so the outcome is told only by which
                    // message comes back.
                    return "配置文件未配置二维码信息!";
                }
            }
            catch (Exception)
            {
                // Any exception, such as a bad path or missing permission, is swallowed and
                // replaced by this error message.
                return "创建配置文件出错!";
            }

        }
    }



}
