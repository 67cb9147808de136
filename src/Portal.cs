/*
 * A serializable link from an entrance cell to an exit cell; the default constructor marks both
 * unavailable, and the copy constructor also copies the JsonIgnore runtime flags.
 */
using Newtonsoft.Json;
using UnityEngine;

public class Portal
{
    public Position from;
    public Position to;
    public int flag;

    [JsonIgnore]
    public bool bStoped = false;
    [JsonIgnore]
    public bool bProcessed;

    public Portal()
    {
        from.MakeItUnAvailable();
        to.MakeItUnAvailable();
        bProcessed = false;
    }

    public Portal (Portal p)
    {
        this.from = p.from;
        this.to = p.to;
        this.flag = p.flag;

        this.bStoped = p.bStoped;
        this.bProcessed = p.bProcessed;
    }
} 
