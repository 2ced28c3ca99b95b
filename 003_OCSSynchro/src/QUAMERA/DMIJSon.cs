/*
 * Turns any object into a JSON string, using a new JavaScriptSerializer for each call.
 */
using System.Web.Script.Serialization;

namespace QUAMERA
{
   class DMIJSon
    {

        public static string toJSon(object o)
        {               
                 JavaScriptSerializer ser = new JavaScriptSerializer();

                return ser.Serialize(o);
            }


   

    }
}
