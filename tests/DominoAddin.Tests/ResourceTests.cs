/*
 * Checks two resources against the code that uses them. The ribbon test walks the XML of four
 * ribbons and matches each callback attribute to a public method of SharedRibbon with the expected
 * signature. It then checks the reverse direction, so that no callback method goes unreferenced.
 * The strings test scans the source files for literal keys passed to tr and requires ThisAddIn.tr
 * to give a value for each one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Microsoft.Office.Core;
using Xunit;

namespace DominoAddin.Tests
{
    /// <summary>
    /// The ribbon XML and the string table: a wrong callback name or a missing text breaks the
    /// ribbon or a dialog only when it is used.
    /// </summary>
    public class ResourceTests
    {
        [Fact]
        public void RibbonXml_NamesEveryCallbackWithOfficesSignature()
        {
            Outlook.Run(() =>
            {
                Type control = typeof(IRibbonControl);
                // Each entry lists the return type first and then the parameter types, so it can
                // be compared with one flat sequence built from a MethodInfo.
                Dictionary<string, Type[]> signatures = new Dictionary<string, Type[]>()
                {
                    { "onLoad", new Type[] { typeof(void), typeof(IRibbonUI) } },
                    { "onShow", new Type[] { typeof(void), typeof(object) } },
                    { "onAction", new Type[] { typeof(void), control } },
                    { "getLabel", new Type[] { typeof(string), control } },
                    { "getDescription", new Type[] { typeof(string), control } },
                    { "getVisible", new Type[] { typeof(bool), control } },
                    { "getEnabled", new Type[] { typeof(bool), control } },
                    { "getImage", new Type[] { typeof(Bitmap), control } },
                };
                // Collects every method name the XML refers to, across all four ribbons, for the
                // reverse check at the end.
                HashSet<string> named = new HashSet<string>();
                foreach (string ribbonId in new string[] { "Microsoft.Outlook.Mail.Read", "Microsoft.Outlook.Appointment", "Microsoft.Outlook.Explorer", "Microsoft.Outlook.Mail.Compose" })
                {
                    string xml = ThisAddIn.sr.GetCustomUI(ribbonId);
                    // A leftover "${" sequence in the returned XML fails here, before parsing.
                    Assert.DoesNotContain("${", xml);
                    // Only attributes whose local name is a known callback kind are checked; all
                    // other attributes, such as id or label, are passed over.
                    foreach (XAttribute a in XDocument.Parse(xml).Descendants().Attributes().Where(a => signatures.ContainsKey(a.Name.LocalName)))
                    {
                        Type[] expected = signatures[a.Name.LocalName];
                        // A toggleButton's onAction also receives the pressed state, so its
                        // expected signature gains a bool parameter.
                        if (a.Parent.Name.LocalName == "toggleButton" && a.Name.LocalName == "onAction")
                        {
                            expected = new Type[] { typeof(void), control, typeof(bool) };
                        }
                        // GetMethod(string) finds public methods only and throws
                        // AmbiguousMatchException for an overloaded name, so each callback needs
                        // one public, unique name.
                        MethodInfo method = typeof(SharedRibbon).GetMethod(a.Value);
                        Assert.True(method != null, a.Value + " is not a callback");
                        // Compares element by element; for example, getLabel must resolve to a
                        // method returning string and taking one IRibbonControl.
                        Assert.Equal(expected, new Type[] { method.ReturnType }.Concat(method.GetParameters().Select(p => p.ParameterType)));
                        named.Add(a.Value);
                    }
                }
                // The reverse set holds public instance methods declared on SharedRibbon itself
                // that take an IRibbonControl, plus the two load and show handlers, which take
                // none.
                IEnumerable<string> callbacks = typeof(SharedRibbon).GetMethods(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly)
                    .Where(m => m.GetParameters().Any(p => p.ParameterType == control) || m.Name == "Ribbon_Load" || m.Name == "backstage_onShow")
                    .Select(m => m.Name);
                // Any such method that is absent from all four ribbons fails the test.
                Assert.Empty(callbacks.Except(named));
            });
        }

        [Fact]
        public void Strings_HoldEveryTextTheCodeAsksFor()
        {
            // Climbs five levels from the test output folder to a folder named src; only .cs files
            // directly in it are searched, not its subfolders.
            string src = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "..", "..", "..", "..", "src");
            // Only calls written exactly as tr("Key") with a word-character literal match; keys
            // built at run time, or with spaces around the quotes, are not seen.
            IEnumerable<string> keys = Directory.GetFiles(src, "*.cs").SelectMany(f => Regex.Matches(File.ReadAllText(f), @"\btr\(""(\w+)""\)").Cast<Match>())
                .Select(m => m.Groups[1].Value).Distinct();
            // Guards against a scan that matches nothing and would let the next check pass
            // vacuously.
            Assert.NotEmpty(keys);
            // Fails if ThisAddIn.tr returns null for any key found.
            Assert.DoesNotContain(keys, k => ThisAddIn.tr(k) == null);
        }
    }
}
