/*
 * Holds three public string constants and an empty constructor; no behaviour is defined around
 * them here.
 */
using System.Web;
using System.Web.Security;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Web.UI.WebControls.WebParts;
using System.Web.UI.HtmlControls;

namespace altaTec.Security
{
    class eSys
    {
        public const string c_param1="PARAM1_PLACEHOLDER";
        public const string c_param2="PARAM2_PLACEHOLDER";
        public const string c_param3="PARAM3_PLACEHOLDER";
        public eSys()
        {
        }
    }
}
