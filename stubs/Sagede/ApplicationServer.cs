// Plain stand-in for Sagede.ApplicationServer.OfficeLine (Sage 100's application server, not rebuilt):
// the context of the running service call, which the stand-in host sets per request.
using Sagede.OfficeLine.Engine;

namespace Sagede.ApplicationServer.OfficeLine
{
    public class ServiceContext
    {
        private static readonly AsyncLocal<ServiceContext> _current = new AsyncLocal<ServiceContext>();

        public ServiceContext(Mandant mandant) => Mandant = mandant;

        public static ServiceContext Current
        {
            get => _current.Value;
            set => _current.Value = value;
        }

        public Mandant Mandant { get; }
    }
}
