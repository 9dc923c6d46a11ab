/*
 * Builds an array of text lines from one object: Format empties the shared list, the subclass's
 * FormatImpl adds lines through line(), and the list is then copied out.
 */
using System.Collections.Generic;
using System.Linq;

namespace Elysium.K2.Batch
{
  public abstract class AbstractBatchResultFormat<T>
  {
    private readonly List<string> lines = new List<string>();

    protected abstract void FormatImpl(T o);

    public string[] Format(T o)
    {
      lines.Clear();
      FormatImpl(o);
      return lines.ToArray();
    }
    protected void line(string str, params object[] arguments)
    {
      if (arguments.Length == 0)
      {
        lines.Add(str);
      }
      else
      {
        lines.Add(string.Format(str, arguments));
      }
    }
  }
}
