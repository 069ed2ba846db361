namespace AlriLor.Peripherals
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Reflection;
    using AlriLor.EF;

    /// <summary>
    /// Base of the peripheral managers (barcode decoders, fingerprint readers). One instance per
    /// manager type. On first use it loads the plug-in assemblies beside this one (the program's
    /// folder) and looks through the program's loaded assemblies for classes
    /// marked [Export(typeof(D))], D one of DecoderWorkerHelperTypes, creates each one's
    /// ImportedType and keeps those that implement one of DecoderWorkerTypes; then OnInitialize runs.
    /// </summary>
    public abstract class PeripheralManagerBase
    {
        static readonly object instancesLock = new object();
        static readonly Dictionary<Type, PeripheralManagerBase> instances = new Dictionary<Type, PeripheralManagerBase>();
        readonly List<object> peripherals = new List<object>();

        protected static T Instance<T>() where T : PeripheralManagerBase, new()
        {
            lock (instancesLock)
            {
                PeripheralManagerBase instance;
                if (!instances.TryGetValue(typeof(T), out instance))
                {
                    instance = new T();
                    instances[typeof(T)] = instance;
                    instance.Initialize();
                }
                return (T)instance;
            }
        }

        protected abstract IEnumerable<string> GetPeripheralCategories { get; }

        /// <summary>
        /// The discovery contracts the plug-ins export under.
        /// </summary>
        protected abstract IEnumerable<Type> DecoderWorkerHelperTypes { get; }

        /// <summary>
        /// The interfaces the created peripherals must implement.
        /// </summary>
        protected abstract IEnumerable<Type> DecoderWorkerTypes { get; }

        protected virtual void OnInitialize()
        {
        }

        protected IEnumerable<T> PeripheralInstances<T>()
        {
            return peripherals.OfType<T>();
        }

        void Initialize()
        {
            var helperTypes = DecoderWorkerHelperTypes.ToList();
            var workerTypes = DecoderWorkerTypes.ToList();
            LoadPlugIns();
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
            {
                Type[] types;
                try
                {
                    if (assembly.IsDynamic)
                        continue;
                    types = assembly.GetTypes();
                }
                catch (ReflectionTypeLoadException ex)
                {
                    types = ex.Types.Where(t => t != null).ToArray();
                }
                catch (Exception)
                {
                    continue;
                }
                foreach (var type in types)
                {
                    try
                    {
                        if (!type.IsClass || type.IsAbstract)
                            continue;
                        if (!type.GetCustomAttributes(typeof(ExportAttribute), false).Cast<ExportAttribute>().Any(x => helperTypes.Contains(x.ContractType)))
                            continue;
                        var discovery = Activator.CreateInstance(type) as IPeripheralDiscovery;
                        if (discovery == null || discovery.ImportedType == null)
                            continue;
                        var peripheral = Activator.CreateInstance(discovery.ImportedType);
                        if (workerTypes.Any(x => x.IsInstanceOfType(peripheral)))
                            peripherals.Add(peripheral);
                    }
                    catch (Exception ex)
                    {
                        Exception(ex, "Cannot load peripheral {0}", type.FullName);
                    }
                }
            }
            Warn("{0}: {1} peripheral(s)", String.Join(",", GetPeripheralCategories.ToArray()), peripherals.Count);
            OnInitialize();
        }

        /// <summary>
        /// Loads the assemblies of the program's folder that are not loaded yet, so that plug-ins
        /// nothing refers to (fingerprint readers, decoders) are seen by the scan.
        /// </summary>
        void LoadPlugIns()
        {
            var loaded = new HashSet<string>(AppDomain.CurrentDomain.GetAssemblies().Select(x => x.GetName().Name), StringComparer.OrdinalIgnoreCase);
            foreach (var file in Directory.GetFiles(Path.GetDirectoryName(typeof(PeripheralManagerBase).Assembly.Location), "*.dll"))
            {
                try
                {
                    if (!loaded.Contains(AssemblyName.GetAssemblyName(file).Name))
                        Assembly.LoadFrom(file);
                }
                catch (BadImageFormatException)
                {
                }
                catch (Exception ex)
                {
                    Exception(ex, "Cannot load {0}", file);
                }
            }
        }

        #region Logging
        protected void Exception(Exception ex, string format, params object[] args)
        {
            Log("EXCEPTION", format, args);
            Console.Error.WriteLine(ex);
        }

        protected void Error(string format, params object[] args)
        {
            Log("ERROR", format, args);
        }

        protected void Warn(string format, params object[] args)
        {
            Log("WARN", format, args);
        }

        void Log(string level, string format, params object[] args)
        {
            Console.Error.WriteLine("{0} {1} {2}: {3}", DateTime.Now.ToString("s"), GetType().Name, level, args == null || args.Length == 0 ? format : String.Format(format, args));
        }
        #endregion
    }
}
