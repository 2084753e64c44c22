/*
 * Exercises the altaTec.Security helpers: MD5 hashing, date-keyed DES, the code and machine-info
 * checks, and PageParamReader driven by real HttpRequest and HttpResponse objects. PageParamReader
 * tests build requests either from a query string through Reader or from a form body through the
 * FormPost worker request. Warnings from Check are captured in a StringWriter and compared as
 * text.
 */
using System;
using System.IO;
using System.Text;
using System.Web;
using System.Web.Hosting;
using altaTec.Security;
using Xunit;

namespace altaTec.Security.Tests
{
    /// <summary>
    /// Hashing, DES, the machine checks and PageParamReader on real System.Web objects.
    /// </summary>
    public class SecurityTests
    {
        [Fact]
        public void Md5HashIsUpperCaseHex()
        {
            // The expected digest is the MD5 of "abc" written as upper-case hex, so the helper's
            // output casing is part of its contract.
            Assert.Equal("900150983CD24FB0D6963F7D28E17F72", Common.HashStringWithMD5("abc"));
        }

        [Fact]
        public void DesRoundTripDependsOnTheDate()
        {
            eDESCryptography des = new eDESCryptography(new DateTime(2010, 11, 15));
            string secret = des.Encrypt("数据源$sa$pw");
            Assert.Matches("^[0-9A-F]+$", secret);
            Assert.Equal("数据源$sa$pw", des.Decrypt(secret));
            // The parameterless constructor must encrypt exactly like the fixed moment 2007-02-20
            // 11:00:00, so that is its default key date.
            Assert.Equal(new eDESCryptography().Encrypt("x"), new eDESCryptography(new DateTime(2007, 2, 20, 11, 0, 0)).Encrypt("x"));
            // A ciphertext made under one date cannot be decrypted under another, which shows the
            // key depends on the date.
            Assert.Throws<Exception>(() => new eDESCryptography(new DateTime(2011, 1, 1)).Decrypt(secret));
            // Input that is not hex is refused with this message rather than decrypted.
            Assert.Equal("字符串格式错误！", Assert.Throws<Exception>(() => des.Decrypt("XYZ")).Message);
        }

        [Fact]
        public void CheckRefusesAWrongCode()
        {
            Assert.False(Common.Check("not-a-code"));
            Assert.False(Common.Check(""));
        }

        [Fact]
        public void ComputerInfoFallsBackWithoutWmi()
        {
            // These are the fixed fallback values the test expects when the hardware queries
            // return nothing in the test environment.
            Assert.Equal("NONE123456", ComputerInfo.GetCpuID());
            Assert.Empty(ComputerInfo.GetAllCpuID());
            Assert.Equal("unknow", ComputerInfo.GetMacAddress());
            Assert.Equal("unknow", ComputerInfo.GetDiskID());
        }

        private static PageParamReader Reader(string query, StringWriter output)
        {
            // The query string feeds QueryString, and the response writes straight into output, so
            // any warning from Check can be read back as text.
            return new PageParamReader(new HttpRequest("", "http://localhost/page.aspx", query), new HttpResponse(output));
        }

        /// <summary>A form post, so that HttpRequest.Form is read from its body.</summary>
        private class FormPost : SimpleWorkerRequest
        {
            private readonly byte[] _body;

            /// <summary>
            /// The temporary directory only serves as a physical path for the worker request; the
            /// body is encoded as UTF-8 bytes for the form.
            /// </summary>
            public FormPost(string form, TextWriter output) : base("/", Path.GetTempPath(), "page.aspx", "", output)
            {
                _body = Encoding.UTF8.GetBytes(form);
            }

            public override string GetHttpVerbName() { return "POST"; }
            public override byte[] GetPreloadedEntityBody() { return _body; }
            public override int GetPreloadedEntityBodyLength() { return _body.Length; }
            /// <summary>
            /// Reporting the body as fully preloaded lets HttpRequest take the form from these
            /// bytes without reading any further stream.
            /// </summary>
            public override bool IsEntireEntityBodyIsPreloaded() { return true; }

            public override string GetKnownRequestHeader(int index)
            {
                // Without the url-encoded content type HttpRequest would not parse the body into
                // Form, and the form-value checks would see nothing.
                if (index == HeaderContentType)
                {
                    return "application/x-www-form-urlencoded";
                }
                return index == HeaderContentLength ? _body.Length.ToString() : base.GetKnownRequestHeader(index);
            }
        }

        [Fact]
        public void CheckWritesAWarningForATaintedQuery()
        {
            StringWriter output = new StringWriter();
            // Both lower-case "or" and upper-case "OR" must trigger the same warning, so keyword
            // matching ignores case.
            Reader("x=1&id=1 or 1=1", output).Check();
            Assert.Equal("ERR404:发现隐患！", output.ToString());

            StringWriter upper = new StringWriter();
            Reader("x=1&id=1 OR 1=1", upper).Check();
            Assert.Equal("ERR404:发现隐患！", upper.ToString());
        }

        [Fact]
        public void CheckLooksAtFormValuesAndPassesCleanRequests()
        {
            StringWriter output = new StringWriter();
            HttpContext post = new HttpContext(new FormPost("name=a;b", output));
            new PageParamReader(post.Request, post.Response).Check();
            // This response is written through the worker request, so it is flushed before its
            // text can appear in output.
            post.Response.Flush();
            Assert.Equal("ERR404:发现隐患！", output.ToString());

            StringWriter clean = new StringWriter();
            // The __VIEWSTATE value holds a ';' yet produces no warning, so Check skips that
            // field.
            HttpContext cleanPost = new HttpContext(new FormPost("name=ab&__VIEWSTATE=a;b", clean));
            new PageParamReader(cleanPost.Request, cleanPost.Response).Check();
            // Both clean requests share one writer, so an empty result proves that neither of them
            // wrote a warning.
            Reader("id=12&name=bolt", clean).Check();
            Assert.Equal("", clean.ToString());
        }

        [Fact]
        public void TypedGettersParseOrThrow()
        {
            PageParamReader reader = Reader("i=42&s=7&l=9000000000&d=2026-12-14&f=1.5&bad=x", new StringWriter());
            Assert.Equal(42, reader.GetParameterAsInt("i"));
            Assert.Equal((short)7, reader.GetParameterAsInt16("s"));
            Assert.Equal(9000000000L, reader.GetParameterAsInt64("l"));
            Assert.Equal(new DateTime(2026, 12, 14), reader.GetParamterAsDateTime("d"));
            Assert.Equal(1.5, reader.GetParamterAsDouble("f"));
            Assert.Equal(1.5f, reader.GetParamterAsFloat("f"));
            Assert.Equal(9000000000L, reader.GetParamter("l", TypeCode.Int64));
            Assert.Equal("参数读取失败：x", Assert.Throws<Exception>(() => reader.GetParameterAsInt32("bad")).Message);
            // 9000000000 lies outside the Int32 range, so the int getter fails with the raw value
            // in the message.
            Assert.Equal("参数读取失败：9000000000", Assert.Throws<Exception>(() => reader.GetParameterAsInt("l")).Message);
            // A missing parameter gives an empty value after the colon rather than a null error.
            Assert.Equal("参数读取失败：", Assert.Throws<Exception>(() => reader.GetParamterAsDouble("missing")).Message);
            Assert.Equal("不支持", Assert.Throws<Exception>(() => reader.GetParamter("i", TypeCode.Boolean)).Message);
        }

        [Fact]
        public void StringParameterRejectsKeyWordsAndIsCut()
        {
            PageParamReader reader = Reader("name=bolt&q=1 union select&u=1 UNION Select", new StringWriter());
            // The second argument is a maximum length: "bolt" is cut to "bo" at 2 and left whole
            // at 10.
            Assert.Equal("bo", reader.GetParamterAsString("name", 2));
            Assert.Equal("bolt", reader.GetParamterAsString("name", 10));
            Assert.Equal("bolt", reader.GetParamter("name", TypeCode.String));
            // A missing parameter yields null, whether or not a length is given.
            Assert.Null(reader.GetParamterAsString("missing"));
            Assert.Null(reader.GetParamterAsString("missing", 2));
            Assert.Equal("参数[q]值异常:1 union select", Assert.Throws<Exception>(() => reader.GetParamterAsString("q")).Message);
            Assert.Equal("参数[u]值异常:1 UNION Select", Assert.Throws<Exception>(() => reader.GetParamterAsString("u")).Message);
        }

        [Fact]
        public void Validators()
        {
            PageParamReader reader = Reader("", new StringWriter());
            // A leading +86 is accepted, while an eleven-digit number starting with 2 is refused.
            Assert.True(reader.IsMobilePhoneNumber("+8613800138000"));
            Assert.False(reader.IsMobilePhoneNumber("23800138000"));
            Assert.True(reader.IsNumber("0123"));
            Assert.False(reader.IsNumber("1,2"));
            // IsNumbers accepts comma-separated digits, whereas IsNumber rejects the comma.
            Assert.True(reader.IsNumbers("1,2"));
            Assert.True(reader.IsLetterAndNumber("ab12"));
            Assert.False(reader.IsLetterAndNumber("ab_12"));
            Assert.True(reader.IsLetter_Number("ab_12"));
            Assert.False(reader.IsWord("a b"));
        }
    }
}
