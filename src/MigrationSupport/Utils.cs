using System;

namespace MigrationSupport
{
    public class Utils
    {
        /// <summary>
        /// Basic's base value for user-defined error numbers; add your own code to it.
        /// </summary>
        public const int vbObjectError = -2147221504;

        public static void StopFunc()
        {
            System.Diagnostics.Debugger.Break();
        }

        /// <summary>
        /// Finds members by exact public name through reflection. Get tries a property, then a
        /// field, then a method, and returns null if none matches.
        /// </summary>
        public static object CallByName(object target, string methodName, CallType callType, params object[] args)
        {

            switch (callType)
            {
                case CallType.Get:
                    var objGet = target.GetType().GetProperty(methodName);
                    if (objGet != null)
                    {
                        return objGet.GetValue(target, args);
                    }
                    var objField = target.GetType().GetField(methodName);
                    if (objField != null)
                    {
                        return objField.GetValue(target);
                    }
                    var objMethod = target.GetType().GetMethod(methodName);
                    if (objMethod != null)
                    {
                        return objMethod.Invoke(target, args);
                    }

                    break;
                case CallType.Let:
                case CallType.Set:
                    var obj = target.GetType().GetProperty(methodName);
                    // Let and Set both assign args[0] to a property. If no property has that name,
                    // obj is null and the call throws.
                    obj.SetValue(target, args[0]);
                    return null;
                case CallType.Method:
                    var objM = target.GetType().GetMethod(methodName);
                    // A name shared by several overloads makes GetMethod throw an ambiguous-match
                    // exception.
                    return objM.Invoke(target, args);
                default:
                    break;
            }

            return null;

        }

        public static string Command()
        {
            return Environment.CommandLine;
        }

        /// <summary>
        /// Raises the error, as Basic's Err.Raise does: the exception carries the number, which
        /// ResumeNext records in GlobalException.
        /// </summary>
        public static void RaiseGlobalException(int number, string source, string description)
        {
            Exception excp = new Exception(description) { Source = source };
            excp.Data["Number"] = number;
            throw excp;
        }

        /// <summary>
        /// Reads what SaveSetting stored, or Default when nothing is stored under the key.
        /// </summary>
        public static string GetSetting(string AppName, string Section, string Key, string Default)
        {
            return Microsoft.VisualBasic.Interaction.GetSetting(AppName, Section, Key, Default);
        }

        /// <summary>
        /// A late-bound collection, walked with foreach.
        /// </summary>
        public static System.Collections.IEnumerable LateCollection(object Obj)
        {
            return (System.Collections.IEnumerable)Obj;
        }

        /// <summary>
        /// Basic's StrConv to and from one byte per character (ISO-8859-1; other characters
        /// become "?"). The one-byte form is kept in a string, a character per byte.
        /// </summary>
        private static readonly System.Text.Encoding OneBytePerChar = System.Text.Encoding.GetEncoding(28591);

        public static string FromUnicode(string Str, int LocaleID)
        {
            return ByteArrayToStr(OneBytePerChar.GetBytes(Str));
        }

        public static string ToUnicode(string Str, int LocaleID)
        {
            return OneBytePerChar.GetString(StrToByteArray(Str));
        }

        public static byte[] StrToByteArray(string Str)
        {
            byte[] bytes = new byte[Str.Length];
            for (int i = 0; i < Str.Length; i++)
                bytes[i] = (byte)Str[i];
            return bytes;
        }

        public static string ByteArrayToStr(byte[] Bytes)
        {
            char[] chars = new char[Bytes.Length];
            for (int i = 0; i < Bytes.Length; i++)
                chars[i] = (char)Bytes[i];
            return new string(chars);
        }

        public static string Format(object Value, string FmtSpec)
        {
            return Microsoft.VisualBasic.Strings.Format(Value, FmtSpec);
        }

        /// <summary>
        /// A string counts as numeric only if it parses as a double. Every other value type, such
        /// as bool or DateTime, counts as numeric; null does not.
        /// </summary>
        public static bool IsNumeric(object Expression)
        {
            if (Expression == null)
                return false;
            if (Expression.GetType().Name == "String")
            {
                return Double.TryParse((string)Expression, out _);
            }
            else
            {
                return Expression.GetType().IsValueType;
            }
        }
        /// <summary>
        /// Null is not an object here, nor, as in Basic, a value of a primitive type such as int,
        /// double or bool. Of the other types, only String and DateTime return false.
        /// </summary>
        public static bool IsObject(object Expression)
        {
            if (Expression == null)
                return false;

            if (!Expression.GetType().IsPrimitive)
            {
                switch (Expression.GetType().Name)
                {
                    case "String":
                    case "Int":
                    case "Double":
                    case "Single":
                    case "DateTime":
                        return false;
                    case "Collection":
                        return true;
                    default:
                        return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Basic's On Error Resume Next: clears the error, runs the action, and records an
        /// exception in GlobalException instead of letting it out. True when one was recorded.
        /// </summary>
        public static bool ResumeNext(Action action)
        {
            GlobalException.Clear();
            try
            {
                action();
                return false;
            }
            catch (Exception excp)
            {
                GlobalException.Initialize(excp);
                return true;
            }
        }

        /// <summary>
        /// Stores the setting where GetSetting reads it (Basic's settings store).
        /// </summary>
        public static void SaveSetting(String AppName, String Section, String Key, String Setting)
        {
            Microsoft.VisualBasic.Interaction.SaveSetting(AppName, Section, Key, Setting);
        }

        public enum CallType
        {
            Method = 1,
            Get = 2,
            Let = 4,
            Set = 8
        }

        public enum MsgBoxStyle
        {
            OkOnly = 0,
            OkCancel = 1,
            AbortRetryIgnore = 2,
            YesNoCancel = 3,
            YesNo = 4,
            RetryCancel = 5,
            Critical = 16,
            Question = 32,
            Exclamation = 48,
            Information = 64,
            DefaultButton1 = 0,
            DefaultButton2 = 256,
            DefaultButton3 = 512,
            ApplicationModal = 0,
            SystemModal = 4096,
            MsgBoxHelp = 16384,
            MsgBoxRight = 524288,
            MsgBoxRtlReading = 1048576,
            MsgBoxSetForeground = 65536,
            DefaultButton4 = 768
        }

        public enum VariantType
        {
            Empty = 0,
            Null = 1,
            Integer = 2,
            Long = 3,
            Single = 4,
            Double = 5,
            Currency = 6,
            Date = 7,
            String = 8,
            Object = 9,
            Error = 10,
            Boolean = 11,
            Variant = 12,
            DataObject = 13,
            Decimal = 14,
            Byte = 17,
            UserDefinedType = 4096,
            Array = 8192
        }


        /// <summary>
        /// Maps by lower-cased CLR type name. Int32 reports Long, and any other type, such as
        /// Int64, throws NotSupportedException.
        /// </summary>
        public static VariantType VarType(object Expression)
        {
            switch (Expression.GetType().Name.LCase())
            {
                case "string":
                    return VariantType.String;
                case "boolean":
                    return VariantType.Boolean;
                case "double":
                    return VariantType.Double;
                case "int":
                    return VariantType.Integer;
                case "long":
                    return VariantType.Long;
                case "int32":
                    return VariantType.Long;
                default:
                    throw new NotSupportedException();
            }
        }
    }
}
