/*
 * Checks that the ActiveX wrapper methods fail when no control is live. The wrapper is added to a
 * form that is never shown. The test expects each listed method to throw
 * AxHost.InvalidActiveXStateException whose text names the failed call.
 */
using System;
using System.Windows.Forms;
using AxLGCLIENTSTARTLib;
using Xunit;

namespace Tests
{
    public class AxLgClientStartTests
    {
        [Fact]
        public void MethodsWithoutControlRaiseInvalidActiveXState()
        {
            using (var form = new Form())
            {
                var ax = new AxLgClientStart();
                form.Controls.Add(ax);

                // Each entry pairs the expected method name with a call using placeholder
                // arguments, so one loop can check every method.
                var calls = new (string Name, Action Call)[]
                {
                    ("CheckOcx", () => ax.CheckOcx()),
                    ("DecompressDir", () => ax.DecompressDir("src", "des")),
                    ("DetectService", () => ax.DetectService("service")),
                    ("RecursiveDelete", () => ax.RecursiveDelete("path")),
                    ("ApplyCount", () => ax.ApplyCount("127.0.0.1:80", "user", "pid")),
                };
                foreach (var c in calls)
                {
                    var e = Assert.Throws<AxHost.InvalidActiveXStateException>(c.Call);
                    // For example, the CheckOcx entry expects the exception text
                    // "Invoke:CheckOcx".
                    Assert.Equal("Invoke:" + c.Name, e.ToString());
                }
            }
        }
    }
}
