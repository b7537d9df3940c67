// Stand-in for the outside error-log library that ViewModelBase uses, which can't be had here.
// ViewModelBase only creates one and calls none of its members. It is compiled into
// LogViewerModels.
namespace Lansano.Library.Component.ErrorLog
{
    /// <summary>
    /// The error log a view model keeps.
    /// </summary>
    public interface IErrorLog
    {
    }

    public class ErrorLog : IErrorLog
    {
    }
}
