using System;
using System.Text;
using Braveren.AppFramework;

namespace Braveren.NGStudio.Editors.SoundstageExtEditor
{
   /// <summary>
   /// Wrapper that writes every message under one fixed component id, with a newline appended.
   /// </summary>
   class Log
   {
      private const UInt32 SoundstageExtUiUser = 951;

      // filter by component, no flags, string form command
      public static void Trace(bool debugFail, string message)
      {
         DebugLog.Trace(SoundstageExtUiUser, 0, message + Environment.NewLine);
      }

      // filter by component, no flags, string form command
      public static void Trace(bool debugFail, string message, params object[] parameters)
      {
         // Uses string.Format, so any literal braces in message must be doubled.
         Trace(debugFail, string.Format(message, parameters));
      }

      // filter by component, no flags, string form command
      public static void Trace(bool debugFail, Exception exception)
      {
         var message = GetExceptionMessage(exception);
         Trace(debugFail, message);
      }

      // Can be used within catch to get all messages from every inner exception
      private static string GetExceptionMessage(Exception exception)
      {
         var builder = new StringBuilder();
         GetExceptionMessageCore(exception, builder, 0);
         return builder.ToString();
      }

      /// <summary>
      /// Writes type, message and stack trace at one more tab per inner exception. For example, an
      /// exception with one inner exception writes its own lines at no indent and the inner one's
      /// at one tab.
      /// </summary>
      private static void GetExceptionMessageCore(Exception exception, StringBuilder builder, int nestedLevel)
      {
         builder.AppendLine(new string('\t', nestedLevel) + exception.GetType().FullName);
         builder.AppendLine(new string('\t', nestedLevel) + exception.Message);
         builder.AppendLine(new string('\t', nestedLevel) + exception.StackTrace);
         if (exception.InnerException != null)
         {
            builder.AppendLine(new string('\t', nestedLevel + 1) + "INNER EXCEPTION:");
            GetExceptionMessageCore(exception.InnerException, builder, nestedLevel + 1);
         }
      }
   }
}
