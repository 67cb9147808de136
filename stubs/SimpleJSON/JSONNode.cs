// Stand-in for SimpleJSON's JSONNode as the Adjust purchase SDK bundles it (namespace
// com.adjust.sdk.purchase): a read-only node over Newtonsoft.Json's JToken.
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace com.adjust.sdk.purchase
{
    public class JSONNode
    {
        readonly JToken m_token;

        JSONNode(JToken token)
        {
            m_token = token;
        }

        /// <summary>The node of the text, or null for a blank text; malformed text throws.</summary>
        public static JSONNode Parse(string aJSON)
        {
            if (aJSON == null || aJSON.Trim().Length == 0)
                return null;
            return new JSONNode(JToken.Parse(aJSON));
        }

        /// <summary>The member of an object, or null when there is none.</summary>
        public JSONNode this[string aKey]
        {
            get
            {
                JObject obj = m_token as JObject;
                JToken member = obj == null ? null : obj[aKey];
                return member == null ? null : new JSONNode(member);
            }
        }

        /// <summary>A value's text (a number or true/false as written); empty for an object or array.</summary>
        public string Value
        {
            get
            {
                JValue value = m_token as JValue;
                if (value == null)
                    return string.Empty;
                return value.Type == JTokenType.String ? (string)value : value.ToString(Formatting.None);
            }
        }
    }
}
