// Stand-in for the ROG Aura service's mediator (AsRogAuraServiceLib, a COM server): it keeps the
// game-script messages it was sent, in order, for a caller to read.
using System.Collections.Generic;

namespace AsRogAuraServiceLib {
    public interface IServiceMediator {
        void set_XmlGameScript(string xml);
    }

    public class ServiceMediatorClass : IServiceMediator {
        // one service serves every mediator
        public static List<string> Messages = new List<string>();

        public void set_XmlGameScript(string xml) {
            Messages.Add(xml);
        }
    }
}
