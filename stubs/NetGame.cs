// Stand-in for the client's connection to the game server, which cannot be had here: it keeps, in order,
// every operation that the client sends (code and parameters). No network and no answers.
using System.Collections.Generic;

namespace MMO.Client.Unity.Plugs
{
    //=====================================================
    public class Operation
    {
        public Operation(string code, object[] parameters)
        {
            Code = code;
            Parameters = parameters;
        }
        public string Code { get; private set; }
        public object[] Parameters { get; private set; }
        public override string ToString() { return Code + "(" + string.Join(", ", Parameters) + ")"; }
    }
    //=====================================================
    public class NetGame
    {
        public readonly List<Operation> m_sent = new List<Operation>();

        public void SendOperation(string code, params object[] parameters)
        {
            m_sent.Add(new Operation(code, parameters));
        }
    }
}
