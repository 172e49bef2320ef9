/*
 * Reads the fixed 192-byte base-information block from an ID card reader and turns it into a
 * Hashtable of name, sex, ID number, birthday, address and photo. ReadCardId drives the device
 * calls in order: InitComm, then Authenticate, then ReadBaseMsg, then CloseComm. It then hands the
 * same buffer to static extractors. Each extractor copies one fixed byte range, decodes it as
 * GB2312 and strips trailing NUL padding. Every device step reports success as 1, and any other
 * value ends in an exception after the port is closed.
 */
using System;
using System.Data;
using System.Text;
using System.Collections;

namespace IdFenbeza
{
    public class IDInterfaceInvoke
    {
        /// <summary>
        /// Registers the code-page encoding provider once per type, before any member runs. Without
        /// it, Encoding.GetEncoding("gb2312") in the extractors throws on runtimes that ship only
        /// the basic encodings.
        /// </summary>
        static IDInterfaceInvoke()
        {
            Encoding.RegisterProvider(CodePagesEncodingProvider.Instance);
        }

        /// <summary>
        /// On success it fills ht and returns "Success". Every failure instead throws an Exception
        /// whose message states which step failed, and ht is not usable then.
        /// </summary>
        public string ReadCardId(string port, out System.Collections.Hashtable ht)
        {
            Comm.Idport objidport = new Comm.Idport();
            // The port string is mapped through Comm.Idport with the Lpt type, and the resulting
            // int, not the original string, is what InitComm receives.
            int port2 = objidport.ModeByHardface(Comm.ShengTypes.Lpt, port);

            try
            {
                System.Collections.Hashtable objItemInformationRegRespond = new System.Collections.Hashtable();
                // 192 bytes is exactly the layout the extractors read: offsets 0 to 191, ending
                // with the end-date field at 183..191.
                byte[] buff = new byte[192];

                //打开串口
                int icdev = Comm.IFenbeza.InitComm(port2);

                // Each device call signals success with 1; any other value takes the else branch,
                // which closes the port and throws a step-specific message.
                if (icdev == 1)
                {
                    //验证是否是内置的卡
                    int status = Comm.IFenbeza.Authenticate();
                    if (status == 1)
                    {
                        int length = 0;

                        //读取基本信息
                        int status1 = Comm.IFenbeza.ReadBaseMsg(buff, ref length);

                        if (status1 == 1)
                        {
                            System.Byte[] Photo = null;
                            // Sex becomes 1 only when the trimmed decoded field equals the single
                            // character compared here; any other content, including an empty
                            // field, gives 0.
                            short Sex = GetSex(buff).Trim() == "男" ? Convert.ToInt16(1) : Convert.ToInt16(0);

                            // ConvertDate returns "" when the birthday field is shorter than 8
                            // characters, and Convert.ToDateTime then throws on ""; the catch
                            // below reports that as the failure.
                            DateTime Birthday = System.Convert.ToDateTime(ConvertDate(GetPeopleBirthday(buff), 1));

                            // Values are trimmed again here because the extractors remove only NUL
                            // padding, not spaces. Add throws on a duplicate key, so each key
                            // appears once in a fresh table.
                            objItemInformationRegRespond.Add("Name", GetName(buff).Trim());
                            objItemInformationRegRespond.Add("Sex", Sex);
                            objItemInformationRegRespond.Add("CertNo", GetPeopleIDCode(buff).Trim());
                            objItemInformationRegRespond.Add("Birthday", Birthday);
                            objItemInformationRegRespond.Add("Address", GetPeopleAddress(buff).Trim());
                            // Photo is stored as a null byte array under the Photo key.
                            objItemInformationRegRespond.Add("Photo", Photo);

                            // ht is assigned only on this path, after every field has been added.
                            ht = objItemInformationRegRespond;

                            //关闭串口
                            Comm.IFenbeza.CloseComm();

                            return "Success";
                        }
                        else
                        {
                            //关闭串口
                            Comm.IFenbeza.CloseComm();
                            throw new Exception("读取身份证的基本信息失败");
                        }
                    }
                    else
                    {
                        //关闭串口
                        Comm.IFenbeza.CloseComm();
                        throw new Exception("卡认证失败");
                    }
                }
                else
                {
                    //关闭串口
                    Comm.IFenbeza.CloseComm();
                    throw new Exception("初始化失败");
                }
            }
            catch (Exception ex)
            {
                //关闭串口
                Comm.IFenbeza.CloseComm();
                // Callers always receive a plain Exception carrying the original message. The
                // specific exception type from the conversions or the branches above is not kept.
                throw new Exception(ex.Message);
            }
        }


        /// <summary>
        /// 时间类型转换
        /// </summary>
        /// <param name="str"></param>
        /// <param name="mode">1年月日转换成为“-”连接的格式,2有效期起止日期转换成"."连接的格式</param>
        /// <returns></returns>
        private string ConvertDate(string str, int mode)
        {
            // Only the first 8 characters are used, so "201011039" in mode 1 still gives
            // "2010-11-03". Strings shorter than 8, or an unknown mode, fall through to the empty
            // result.
            if (1 == mode)
            {
                //20101103->2010-11-03
                if (str.Length >= 8)
                {
                    string year = str.Substring(0,4);
                    string month = str.Substring(4, 2);
                    string day = str.Substring(6, 2);
                    return string.Format("{0}-{1}-{2}", year, month, day);
                }
            }
            else if (2 == mode)
            {
                //20101103->2010.11.03
                //长期不进行转换
                if (str.Equals("长期"))
                {
                    // The literal is returned unchanged so that an open-ended validity period
                    // passes through, where the length check would otherwise turn it into "".
                    return "长期";
                }

                if (str.Length >= 8)
                {
                    string year = str.Substring(0, 4);
                    string month = str.Substring(4, 2);
                    string day = str.Substring(6, 2);
                    return string.Format("{0}.{1}.{2}", year, month, day);
                }
            }
            return "";
        }

        /// <summary>
        /// Name occupies bytes 0..30. Unlike the other extractors it trims NULs from both ends, and
        /// mesge must hold at least 31 bytes.
        /// </summary>
        static string GetName(Byte[] mesge)
        {
            Byte[] NameInBytes = null;
            NameInBytes = new Byte[31];
            for (int i = 0; i < 31; i++)
                NameInBytes[i] = mesge[i];

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            // GetCharCount sizes the char array exactly for the 31 bytes, so GetChars fills it
            // fully. Zero padding bytes decode to '\0', which the trim at the end removes.
            Char[] chars = new Char[gb2312.GetCharCount(NameInBytes, 0, 31)];
            gb2312.GetChars(NameInBytes, 0, 31, chars, 0);

            string name = new String(chars);

            return name.Trim(new char[1] { '\0' });
        }

        /// <summary>
        /// Sex occupies bytes 31..33. Three bytes leave room for one two-byte GB2312 character plus
        /// a NUL.
        /// </summary>
        static string GetSex(Byte[] mesge)
        {
            Byte[] SexInBytes = null;
            SexInBytes = new Byte[3];
            int count = 0;
            for (int i = 31; i < 34; i++)
            {
                SexInBytes[count] = mesge[i];
                count++;
            }
            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(SexInBytes, 0, 3)];
            gb2312.GetChars(SexInBytes, 0, 3, chars, 0);

            string sex = new String(chars);

            return sex.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Nation occupies bytes 34..43 and is decoded the same way.
        /// </summary>
        static string GetPeopleNation(Byte[] mesge)
        {
            Byte[] NationInBytes = null;
            NationInBytes = new Byte[10];
            int count = 0;
            for (int i = 34; i < 44; i++)
            {
                NationInBytes[count] = mesge[i];
                count++;
            }

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(NationInBytes, 0, 10)];
            gb2312.GetChars(NationInBytes, 0, 10, chars, 0);

            string Nation = new String(chars);

            return Nation.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Birthday occupies bytes 44..52. Nine bytes hold eight digit characters plus padding, so
        /// the trimmed result normally has the 8 characters that ConvertDate mode 1 needs.
        /// </summary>
        static string GetPeopleBirthday(Byte[] mesge)
        {
            Byte[] birthdayInBytes = null;
            birthdayInBytes = new Byte[9];
            int count = 0;
            for (int i = 44; i < 53; i++)
            {
                birthdayInBytes[count] = mesge[i];
                count++;
            }

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(birthdayInBytes, 0, 9)];
            gb2312.GetChars(birthdayInBytes, 0, 9, chars, 0);

            string birthday = new String(chars);

            return birthday.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Address occupies bytes 53..123, which is 71 bytes, the longest field in the block.
        /// </summary>
        static string GetPeopleAddress(Byte[] mesge)
        {
            Byte[] addressInBytes = null;
            addressInBytes = new Byte[71];
            int count = 0;
            for (int i = 53; i < 124; i++)
            {
                addressInBytes[count] = mesge[i];
                count++;
            }

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(addressInBytes, 0, 71)];
            gb2312.GetChars(addressInBytes, 0, 71, chars, 0);
            string address = new String(chars);

            return address.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// ID code occupies bytes 124..142, which is 19 bytes, and is decoded as GB2312 like the
        /// text fields.
        /// </summary>
        static string GetPeopleIDCode(Byte[] mesge)
        {
            Byte[] IDCodeInBytes = null;
            IDCodeInBytes = new Byte[19];
            int count = 0;
            for (int i = 124; i < 143; i++)
            {
                IDCodeInBytes[count] = mesge[i];
                count++;
            }
            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(IDCodeInBytes, 0, 19)];
            gb2312.GetChars(IDCodeInBytes, 0, 19, chars, 0);

            string IDCode = new String(chars);

            return IDCode.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// The issuing department occupies bytes 143..173, which is 31 bytes, following the ID
        /// code.
        /// </summary>
        static string GetDepartment(Byte[] mesge)
        {
            Byte[] agencyInBytes = null;
            agencyInBytes = new Byte[31];
            int count = 0;
            for (int i = 143; i < 174; i++)
            {
                agencyInBytes[count] = mesge[i];
                count++;
            }
            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(agencyInBytes, 0, 31)];
            gb2312.GetChars(agencyInBytes, 0, 31, chars, 0);

            string agency = new String(chars);

            return agency.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Validity start date occupies bytes 174..182, using the same 9-byte date shape as the
        /// birthday.
        /// </summary>
        static string GetStartDate(Byte[] mesge)
        {
            Byte[] startDateInBytes = null;
            startDateInBytes = new Byte[9];
            int count = 0;
            for (int i = 174; i < 183; i++)
            {
                startDateInBytes[count] = mesge[i];
                count++;
            }

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(startDateInBytes, 0, 9)];
            gb2312.GetChars(startDateInBytes, 0, 9, chars, 0);
            string startDate = new String(chars);

            return startDate.TrimEnd(new char[] { '\0' });
        }

        /// <summary>
        /// Validity end date occupies the last 9 bytes, 183..191. Reading it requires the full
        /// 192-byte buffer, or the index loop throws IndexOutOfRangeException.
        /// </summary>
        static string GetEndDate(Byte[] mesge)
        {
            Byte[] endDateInBytes = null;
            endDateInBytes = new Byte[9];
            int count = 0;
            for (int i = 183; i < 192; i++)
            {
                endDateInBytes[count] = mesge[i];
                count++;
            }

            Encoding gb2312 = Encoding.GetEncoding("gb2312");

            Char[] chars = new Char[gb2312.GetCharCount(endDateInBytes, 0, 9)];
            gb2312.GetChars(endDateInBytes, 0, 9, chars, 0);

            string endDate = new String(chars);

            return endDate.TrimEnd(new char[] { '\0' });
        }

    }
}
