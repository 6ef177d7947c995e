#pragma warning disable CS8981 // the callers name the class in lower case
namespace EslCoreWebApplication.Models
{
    /// <summary>
    /// One value wrapped for a JSON answer: {"data": value}.
    /// </summary>
    public class bd<T>
    {
        public T data { get; }

        public bd(T data)
        {
            this.data = data;
        }
    }
}
