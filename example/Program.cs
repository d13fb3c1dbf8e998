using System;
using System.IO;

namespace com.lordevan.Rows.Example
{
  // Does the web service's part with Caltevex messages: reads each message file named on the command line,
  // processes it and prints the result text.
  public static class Program
  {
    public static int Main(string[] args)
    {
      foreach (string path in args)
      {
        CaltevexTransaction transaction = new CaltevexTransaction().Deserialize(File.ReadAllText(path));
        Console.WriteLine(path + ":");
        Console.WriteLine(new CaltevexUtilities().ProcessCaltevexTransactions(transaction));
      }
      return args.Length == 0 ? 1 : 0;
    }
  }
}
