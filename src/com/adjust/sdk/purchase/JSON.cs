 

/*
 * Thin static entry point that forwards JSON text to JSONNode.Parse.
 */
namespace com.adjust.sdk.purchase
{
    public static class JSON
    {
        public static JSONNode Parse(string aJSON)
        {
            return JSONNode.Parse(aJSON);
        }
    }
}
