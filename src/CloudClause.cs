using System.Collections.Generic;
using Newtonsoft.Json.Linq;

/// <summary>
/// One condition of a bucket query, in the JSON form the query request carries
/// (e.g. {"type":"eq","field":"_owner","value":"..."}).
/// </summary>
public class CloudClause
{
	private readonly JObject m_json;

	private CloudClause(JObject json)
	{
		m_json = json;
	}

	/// <summary>
	/// Every object of the bucket.
	/// </summary>
	public static CloudClause All()
	{
		JObject o = new JObject();
		o["type"] = "all";
		return new CloudClause(o);
	}

	/// <summary>
	/// Objects whose field equals the value.
	/// </summary>
	public static CloudClause Equals(string key, object value)
	{
		JObject o = new JObject();
		o["type"] = "eq";
		o["field"] = key;
		o["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value);
		return new CloudClause(o);
	}

	/// <summary>
	/// Objects whose field is one of the values.
	/// </summary>
	public static CloudClause In(string key, IEnumerable<string> values)
	{
		JObject o = new JObject();
		o["type"] = "in";
		o["field"] = key;
		o["values"] = new JArray(values);
		return new CloudClause(o);
	}

	/// <summary>
	/// Objects that meet every clause.
	/// </summary>
	public static CloudClause And(params CloudClause[] clauses)
	{
		JObject o = new JObject();
		o["type"] = "and";
		JArray list = new JArray();
		foreach (CloudClause c in clauses)
		{
			list.Add(c.ToJson());
		}
		o["clauses"] = list;
		return new CloudClause(o);
	}

	public JObject ToJson()
	{
		return (JObject)m_json.DeepClone();
	}
}
