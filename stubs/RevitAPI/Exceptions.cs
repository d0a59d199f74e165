// Stand-in for Autodesk Revit's API (not Autodesk's code): exceptions and command attributes.
using System;

namespace Autodesk.Revit.Exceptions
{
    /// <summary>Base of the Revit API exceptions.</summary>
    public class ApplicationException : System.ApplicationException
    {
        public ApplicationException() { }
        public ApplicationException(string message) : base(message) { }
    }
    /// <summary>An operation is not valid in the current state.</summary>
    public class InvalidOperationException : ApplicationException
    {
        public InvalidOperationException() { }
        public InvalidOperationException(string message) : base(message) { }
    }
    /// <summary>A deleted (or otherwise invalid) object was used.</summary>
    public class InvalidObjectException : InvalidOperationException
    {
        public InvalidObjectException() : base("The referenced object is not valid, possibly because it has been deleted from the database, or its creation was undone.") { }
    }
    /// <summary>The user cancelled (Esc).</summary>
    public class OperationCanceledException : ApplicationException
    {
        public OperationCanceledException() : base("The user aborted the pick operation.") { }
        public OperationCanceledException(string message) : base(message) { }
    }
    /// <summary>An argument is not valid.</summary>
    public class ArgumentException : ApplicationException
    {
        public ArgumentException() { }
        public ArgumentException(string message) : base(message) { }
    }
    /// <summary>An argument is out of range.</summary>
    public class ArgumentOutOfRangeException : ArgumentException
    {
        public ArgumentOutOfRangeException() { }
        public ArgumentOutOfRangeException(string message) : base(message) { }
    }
    /// <summary>A required argument is null.</summary>
    public class ArgumentNullException : ArgumentException
    {
        public ArgumentNullException() { }
        public ArgumentNullException(string message) : base(message) { }
    }
    /// <summary>Arguments are inconsistent with each other (e.g. a curve too short).</summary>
    public class ArgumentsInconsistentException : ArgumentException
    {
        public ArgumentsInconsistentException() { }
        public ArgumentsInconsistentException(string message) : base(message) { }
    }
}

namespace Autodesk.Revit.Attributes
{
    public enum TransactionMode { Automatic, Manual, ReadOnly }
    public enum RegenerationOption { Automatic, Manual }

    /// <summary>How Revit wraps a command in transactions.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class TransactionAttribute : Attribute
    {
        public TransactionAttribute(TransactionMode mode) { Mode = mode; }
        public TransactionMode Mode { get; }
    }

    /// <summary>Regeneration option of a command.</summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public class RegenerationAttribute : Attribute
    {
        public RegenerationAttribute(RegenerationOption option) { Option = option; }
        public RegenerationOption Option { get; }
    }
}
