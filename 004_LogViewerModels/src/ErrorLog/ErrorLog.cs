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
        public ErrorLog()
        {
        }
    }
}
