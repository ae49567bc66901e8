// Stand-in for Autodesk Revit's API (applications, creation factories, command attributes, exceptions): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public partial class Application
    {
        public string SharedParametersFilename { get; set; } = "";
        public double ShortCurveTolerance => 1.0 / 256;
        public Creation.Application Create { get; } = new();
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        /// <summary>
        /// Handlers added here are discarded and never called. Revit raises this event whenever
        /// failures are processed at the end of a transaction.
        /// </summary>
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing { add { } remove { } }

        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            return new DefinitionFile(SharedParametersFilename);
        }

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
    }

    public partial class ControlledApplication
    {
        public ControlledApplication(Application application = null) { Application = application ?? new Application(); }
        public Application Application { get; }
        public string SharedParametersFilename { get => Application.SharedParametersFilename; set => Application.SharedParametersFilename = value; }
        public Creation.Application Create => Application.Create;
        public DefinitionFile OpenSharedParameterFile() => Application.OpenSharedParameterFile();
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
    }
}

namespace Autodesk.Revit.Creation
{
    public partial class Application
    {
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new(categorySet);
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new(categorySet);
    }
}

namespace Autodesk.Revit.Attributes
{
    /// <summary>
    /// Only Manual exists here. Revit's TransactionMode also has ReadOnly.
    /// </summary>
    public enum TransactionMode { Manual }
    public enum RegenerationOption { Manual }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class TransactionAttribute : Attribute
    {
        /// <summary>
        /// The mode is discarded, and no Mode property is kept. Revit's attribute exposes the mode
        /// it was given.
        /// </summary>
        public TransactionAttribute(TransactionMode mode) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public partial class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public partial class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
    }
    public partial class ArgumentException : ApplicationException { public ArgumentException() { } public ArgumentException(string message) : base(message) { } }
    public partial class ArgumentNullException : ArgumentException { public ArgumentNullException() { } public ArgumentNullException(string message) : base(message) { } }
    public partial class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException() { } public ArgumentOutOfRangeException(string message) : base(message) { } }
    public partial class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException() { } public ArgumentsInconsistentException(string message) : base(message) { } }
    public partial class InvalidOperationException : ApplicationException { public InvalidOperationException() { } public InvalidOperationException(string message) : base(message) { } }
    public partial class InvalidObjectException : InvalidOperationException { public InvalidObjectException() { } public InvalidObjectException(string message) : base(message) { } }
    public partial class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException() { } public ModificationOutsideTransactionException(string message) : base(message) { } }
    public partial class InternalException : ApplicationException { public InternalException() { } public InternalException(string message) : base(message) { } }
    public partial class OperationCanceledException : ApplicationException { public OperationCanceledException() { } public OperationCanceledException(string message) : base(message) { } }
}
