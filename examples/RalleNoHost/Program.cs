using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using RalleNo.ElectronicInvoice;

namespace RalleNoHost
{
    // Plays the POS that calls the COM library RalleNo by name: creates ElectronicInvoice,
    // calls the IProbaDll member named on the command line with the arguments that follow
    // and prints what it returns.
    //   RalleNoHost TLVutf8 "Seller" 300000000000003 2022-01-01T10:00:00Z 115.00 15.00
    // An argument @file stands for the file's text (a fingerprint or a UBL is longer than a command line may be).
    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length == 0)
            {
                Console.WriteLine("usage: RalleNoHost <member> [arguments...]");
                Console.WriteLine("members: " + string.Join(", ", typeof(IProbaDll).GetMethods().Select(m => m.Name)));
                return 2;
            }
            MethodInfo member = typeof(IProbaDll).GetMethods().FirstOrDefault(m => m.Name.Equals(args[0], StringComparison.OrdinalIgnoreCase));
            if (member == null)
            {
                Console.WriteLine("no member " + args[0]);
                return 2;
            }
            ParameterInfo[] parameters = member.GetParameters();
            if (args.Length - 1 != parameters.Length)
            {
                Console.WriteLine(member.Name + "(" + string.Join(", ", parameters.Select(p => p.ParameterType.Name + " " + p.Name)) + ")");
                return 2;
            }
            object[] values = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                string text = args[i + 1].StartsWith("@") ? File.ReadAllText(args[i + 1].Substring(1)) : args[i + 1];
                values[i] = Convert.ChangeType(text, parameters[i].ParameterType, CultureInfo.InvariantCulture);
            }
            IProbaDll invoice = new ElectronicInvoice();
            object result = member.Invoke(invoice, values);
            if (result == null || result is string || result.GetType().IsPrimitive)
            {
                Console.WriteLine(result);
            }
            else
            {
                foreach (PropertyInfo property in result.GetType().GetProperties())
                {
                    Console.WriteLine(property.Name + ": " + property.GetValue(result));
                }
            }
            return 0;
        }
    }
}
