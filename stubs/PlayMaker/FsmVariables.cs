// Stand-in for HutongGames.PlayMaker.FsmVariables (PlayMaker): an Fsm's (or the globals') variables by
// name. The graphs and the globals asset that declare them are scene data and are not written, so a
// variable is made the first time its name is looked up, and that name then always finds it.
using System.Collections.Generic;

namespace HutongGames.PlayMaker
{
    public class FsmVariables
    {
        readonly Dictionary<string, NamedVariable> m_variables = new Dictionary<string, NamedVariable>();

        public FsmBool FindFsmBool(string name) { return Find<FsmBool>(name); }

        public FsmInt FindFsmInt(string name) { return Find<FsmInt>(name); }

        public FsmGameObject FindFsmGameObject(string name) { return Find<FsmGameObject>(name); }

        public FsmVector2 FindFsmVector2(string name) { return Find<FsmVector2>(name); }

        T Find<T>(string name) where T : NamedVariable, new()
        {
            // PlayMaker keeps one list a type, so one name may stand for a variable of each type.
            string key = typeof(T).Name + ":" + name;
            NamedVariable variable;
            if (!m_variables.TryGetValue(key, out variable))
            {
                variable = new T { Name = name };
                m_variables[key] = variable;
            }
            return (T)variable;
        }
    }
}
