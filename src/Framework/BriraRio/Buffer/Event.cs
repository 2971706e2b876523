/*
 * Data record for one tracked event; EventFactory fills it and the buffers keep it as JSON lines.
 */
using System.Collections.Generic;

namespace BrataRen.Framework.BriraRio.SDK
    {
    public class Event
    {
        public long t;
        public string u;
        public string a;
        public string e;
        public Dictionary<string,string> s;
        public Dictionary<string,string> d;
        public Dictionary<string,string> p;
    }
}
