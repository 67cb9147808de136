using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

/// <summary>
/// A bucket query: a clause (every object when none is given), an optional sort key and an optional
/// limit, sent as {"bucketQuery":{"clause":...,"orderBy":...,"descending":...},"bestEffortLimit":...}.
/// </summary>
public class CloudQuery
{
	private readonly CloudClause m_clause;

	public string OrderBy { get; set; }
	public bool Descending { get; set; }
	public int Limit { get; set; }

	public CloudQuery() : this(null)
	{
	}

	public CloudQuery(CloudClause clause)
	{
		m_clause = clause ?? CloudClause.All();
	}

	public JObject toJson()
	{
		JObject bucketQuery = new JObject();
		bucketQuery["clause"] = m_clause.ToJson();
		if (!string.IsNullOrEmpty(OrderBy))
		{
			bucketQuery["orderBy"] = OrderBy;
			bucketQuery["descending"] = Descending;
		}
		JObject o = new JObject();
		o["bucketQuery"] = bucketQuery;
		if (Limit > 0)
		{
			o["bestEffortLimit"] = Limit;
		}
		return o;
	}

	public override string ToString()
	{
		return toJson().ToString(Formatting.None);
	}
}
