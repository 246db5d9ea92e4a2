/*
 * Builds one lazily created MEF container over this assembly. Conventions export every
 * payment-extension and hook-point type as itself and as its interfaces, with a new instance per
 * request. Each public lookup goes through Resolve, which turns any composition failure into a
 * fallback value, adds the message to a shared list and tries to log it. Callers therefore get
 * empty or null results instead of exceptions.
 */
using VelnoMex.Shopify.Sage100Connect.OrderService.Core.Contract;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.ComponentModel.Composition.Registration;
using System.Reflection;

namespace VelnoMex.Shopify.Sage100Connect.OrderService.Core.OrderServiceExtension
{
    public class ExtensionComposer
    {
        private static ExtensionComposer _instance;
        private static readonly object _instanceLock = new object();
        private readonly CompositionContainer _container;
        /// <summary>
        /// Resolve appends one entry per failed lookup, and nothing here ever clears the list.
        /// </summary>
        private readonly List<string> _diagnostics = new List<string>();

        public static ExtensionComposer Instance
        {
            // The first access runs the constructor, which builds the catalog and container.
            get { lock (_instanceLock) { return _instance ?? (_instance = new ExtensionComposer()); } }
        }

        /// <summary>
        /// Exposes non-fatal extension loading failures for diagnostics without crashing service startup.
        /// </summary>
        public IReadOnlyList<string> Diagnostics => _diagnostics;

        private ExtensionComposer()
        {
            RegistrationBuilder defaultExports = CreateDefaultExports();
            // Only types in this assembly are scanned, and the registration conventions apply to
            // them even without Export attributes.
            var catalog = new AggregateCatalog(new AssemblyCatalog(typeof(ExtensionComposer).Assembly, defaultExports));
            _container = new CompositionContainer(catalog, CompositionOptions.IsThreadSafe);
        }

        public T GetExportedValue<T>()
        {
            return Resolve(() => _container.GetExportedValue<T>(), default(T), "GetExportedValue");
        }

        public IEnumerable<Lazy<T>> LookupAll<T>()
        {
            return Resolve(() => _container.GetExports<T>(), Array.Empty<Lazy<T>>(), "LookupAll");
        }

        public IEnumerable<T> GetExportedValues<T>()
        {
            return Resolve(() => _container.GetExportedValues<T>(), Array.Empty<T>(), "GetExportedValues");
        }

        public Lazy<T> GetExport<T>()
        {
            // Unlike the collection lookups, a failure here returns null rather than an empty
            // sequence.
            return Resolve(() => _container.GetExport<T>(), (Lazy<T>)null, "GetExport");
        }

        private TResult Resolve<TResult>(Func<TResult> resolve, TResult fallback, string operation)
        {
            try
            {
                return resolve();
            }
            catch (Exception ex)
            {
                // The type name is that of the result, so a failed GetExportedValues gives
                // "GetExportedValues<IEnumerable`1> failed: …" rather than naming T.
                string message = string.Format("{0}<{1}> failed: {2}", operation, typeof(TResult).Name, ex.Message);
                lock (_diagnostics)
                {
                    _diagnostics.Add(message);
                }
                LogFailure(operation, message, ex);
                return fallback;
            }
        }

        private static void LogFailure(string operation, string message, Exception exception)
        {
            try
            {
                Logger.Error(nameof(ExtensionComposer), operation, message, exception);
            }
            catch
            {
                // Logging must never prevent safe fallback behavior for optional extensions.
            }
        }

        private static RegistrationBuilder CreateDefaultExports()
        {
            var exports = new RegistrationBuilder();

            // With NonShared, each lookup creates a fresh instance instead of reusing one from the
            // container.
            exports.ForTypesDerivedFrom<IPaymentExtension>()
                .Export()
                .ExportInterfaces()
                .SetCreationPolicy(CreationPolicy.NonShared);
            exports.ForTypesDerivedFrom<IHookPoint>()
                .Export()
                .ExportInterfaces()
                .SetCreationPolicy(CreationPolicy.NonShared);

            return exports;
        }
    }
}
