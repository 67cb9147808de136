/*
 * A singleton logging facade whose methods accept text but do no work. AddLog(str) forwards to
 * AddLogMainRole.
 */
using UnityEngine;

public class RoleLog : SingletonClass<RoleLog>
{
    public RoleLog()
    {

    }


    public void AddLog(string name, string str)
    {
    }


    public void AddLog(string str)
    {
        AddLogMainRole(str);
    }

    public void AddLogCat(string str)
    {
    }

    public void AddLogMainRole(string str)
    {
    }


    public void Export()
    {
    }

    public void CloseStream()
    {
    }
}
