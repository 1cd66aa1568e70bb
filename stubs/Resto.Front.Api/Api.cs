// Stand-in of the front's plug-in API (the POS program that loads the plug-in), written from the
// plug-in's calls only. PluginContext is set up by InMemoryFront.Load; the front grants no licence.
using System;
using Resto.Front.Api.InMemory;

namespace Resto.Front.Api
{
    /// <summary>
    /// What the front hands to a plug-in. The in-memory front answers operations, notifications
    /// and integration calls.
    /// </summary>
    public static class PluginContext
    {
        public static InMemoryFront Operations { get; internal set; }

        public static InMemoryFront Notifications => Operations;

        public static InMemoryFront Integration => Operations;

        public static ConsoleLog Log { get; } = new ConsoleLog();
    }

    /// <summary>
    /// A plug-in: the front creates it once its licence check is passed and disposes it on unload.
    /// </summary>
    public interface IFrontPlugin : IDisposable
    {
    }
}

namespace Resto.Front.Api.Attributes
{
    /// <summary>
    /// The licence module the front asks for before it loads the plug-in.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class PluginLicenseModuleIdAttribute : Attribute
    {
        public PluginLicenseModuleIdAttribute(int moduleId)
        {
            ModuleId = moduleId;
        }

        public int ModuleId { get; }
    }
}

namespace Resto.Front.Api.Exceptions
{
    /// <summary>
    /// Thrown when another user holds the entity; the in-memory front holds no locks.
    /// </summary>
    public class EntityAlreadyInUseException : Exception
    {
    }
}

namespace Resto.Front.Api.UI
{
    public interface IReceiptPrinter
    {
    }

    public interface IViewManager
    {
    }
}

namespace Resto.Front.Api.Extensions
{
    public static class OperationExtensions
    {
        /// <summary>
        /// An error message shown for the default time.
        /// </summary>
        public static void AddErrorMessage(this InMemoryFront front, string message, string source)
        {
            front.AddErrorMessage(message, source, TimeSpan.FromSeconds(10));
        }
    }
}
