// Stand-in for Autodesk Revit's API (applications, creation factories, command attributes, exceptions): Revit is a CAD host and is not rebuilt; only the members the add-in calls.
using Autodesk.Revit.DB;
using Autodesk.Revit.DB.Events;

namespace Autodesk.Revit.ApplicationServices
{
    public class Application
    {
        public string SharedParametersFilename { get; set; } = "";
        public string VersionNumber => "2025";
        public string VersionName => "Autodesk Revit 2025 (stand-in)";
        public string Language => "English_USA";
        public double ShortCurveTolerance => 1.0 / 256;
        public Creation.Application Create { get; } = new();
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged;
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened;
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing;
        public event EventHandler<FailuresProcessingEventArgs> FailuresProcessing;

        /// <summary>Reads the file named by SharedParametersFilename; null when it is not set or does not exist, as in Revit.</summary>
        public DefinitionFile OpenSharedParameterFile()
        {
            if (string.IsNullOrEmpty(SharedParametersFilename) || !File.Exists(SharedParametersFilename)) return null;
            return new DefinitionFile(SharedParametersFilename);
        }

        internal void RaiseDocumentChanged(DocumentChangedEventArgs args) => DocumentChanged?.Invoke(this, args);
        internal void RaiseDocumentOpened(Document document) => DocumentOpened?.Invoke(this, new DocumentOpenedEventArgs(document));
        internal void RaiseDocumentClosing(Document document) => DocumentClosing?.Invoke(this, new DocumentClosingEventArgs(document));
    }

    public class ControlledApplication
    {
        /// <summary>Stand-in: the application that a host hands to an add-in at start-up.</summary>
        public ControlledApplication(Application application = null) { Application = application ?? new Application(); }
        /// <summary>Stand-in: the session application, which the host hands to the documents it opens.</summary>
        public Application Application { get; }
        public string SharedParametersFilename { get => Application.SharedParametersFilename; set => Application.SharedParametersFilename = value; }
        public string VersionNumber => Application.VersionNumber;
        public string VersionName => Application.VersionName;
        public Creation.Application Create => Application.Create;
        public DefinitionFile OpenSharedParameterFile() => Application.OpenSharedParameterFile();
        public event EventHandler<DocumentChangedEventArgs> DocumentChanged { add => Application.DocumentChanged += value; remove => Application.DocumentChanged -= value; }
        public event EventHandler<DocumentOpenedEventArgs> DocumentOpened { add => Application.DocumentOpened += value; remove => Application.DocumentOpened -= value; }
        public event EventHandler<DocumentClosingEventArgs> DocumentClosing { add => Application.DocumentClosing += value; remove => Application.DocumentClosing -= value; }
    }
}

namespace Autodesk.Revit.Creation
{
    public class Application
    {
        public CategorySet NewCategorySet() => new();
        public InstanceBinding NewInstanceBinding(CategorySet categorySet) => new(categorySet);
        public InstanceBinding NewInstanceBinding() => new();
        public TypeBinding NewTypeBinding(CategorySet categorySet) => new(categorySet);
        public TypeBinding NewTypeBinding() => new();
        public XYZ NewXYZ(double x, double y, double z) => new(x, y, z);
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Manual, ReadOnly }
    public enum RegenerationOption { Manual }
    public enum JournalingMode { UsingCommandData, NoCommandData }

    [AttributeUsage(AttributeTargets.Class)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class JournalingAttribute : Attribute
    {
        public JournalingAttribute(JournalingMode mode) { Mode = mode; }
        public JournalingMode Mode { get; }
    }
}

namespace Autodesk.Revit.Exceptions
{
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
        public ApplicationException(string message, Exception inner) : base(message, inner) { }
    }
    public class ArgumentException : ApplicationException { public ArgumentException() { } public ArgumentException(string message) : base(message) { } }
    public class ArgumentNullException : ArgumentException { public ArgumentNullException() { } public ArgumentNullException(string message) : base(message) { } }
    public class ArgumentOutOfRangeException : ArgumentException { public ArgumentOutOfRangeException() { } public ArgumentOutOfRangeException(string message) : base(message) { } }
    public class ArgumentsInconsistentException : ArgumentException { public ArgumentsInconsistentException() { } public ArgumentsInconsistentException(string message) : base(message) { } }
    public class InvalidOperationException : ApplicationException { public InvalidOperationException() { } public InvalidOperationException(string message) : base(message) { } }
    public class InvalidObjectException : InvalidOperationException { public InvalidObjectException() { } public InvalidObjectException(string message) : base(message) { } }
    public class ModificationOutsideTransactionException : InvalidOperationException { public ModificationOutsideTransactionException() { } public ModificationOutsideTransactionException(string message) : base(message) { } }
    public class InternalException : ApplicationException { public InternalException() { } public InternalException(string message) : base(message) { } }
    public class OperationCanceledException : ApplicationException { public OperationCanceledException() { } public OperationCanceledException(string message) : base(message) { } }
}
