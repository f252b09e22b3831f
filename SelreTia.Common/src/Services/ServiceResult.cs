/*
 * Wraps the outcome of a service call: CreateSuccess carries data and an optional message, while
 * CreateError carries only a message and leaves Data at its default, for example null for
 * reference types.
 */
namespace SelreTia.Common.Services;

public class ServiceResult<T>
{
    public bool Success { get; set; }
    public T Data { get; set; }
    public string Message { get; set; } = string.Empty;

    public static ServiceResult<T> CreateSuccess(T data, string message = "")
    {
        return new ServiceResult<T> { Success = true, Data = data, Message = message };
    }

    public static ServiceResult<T> CreateError(string message)
    {
        return new ServiceResult<T> { Success = false, Message = message };
    }
}
