/// <summary>
/// Renders a named Razor partial with a model into a string asynchronously.
/// </summary>
public interface IRazorPartialToStringRenderer
{
  Task<string> RenderPartialToStringAsync<TModel>(string partialName, TModel model);
}
