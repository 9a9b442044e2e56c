/*
 * Exercises the framework's writers and helpers directly, with no site. Covered are a filtering
 * writer that drops listed attributes, styles and strings, and a wrapper that encodes text and
 * writes boolean attributes. The script and style helpers run in a separate domain with a faulty
 * configuration, and two controls are checked for their argument errors and change events. Each
 * test builds its own writers or controls, so none depends on another.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web.UI;
using System.Web.UI.WebControls;
using EvvaVik.ZalriNia.Framework.Web;
using EvvaVik.ZalriNia.Framework.Web.Configuration;
using EvvaVik.ZalriNia.Framework.Web.UI;
using NUnit.Framework;
using BoundField = EvvaVik.ZalriNia.Framework.Web.UI.WebControls.BoundField;
using TinyMCE = EvvaVik.ZalriNia.Framework.Web.UI.WebControls.TinyMCE;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.UI
{
    // Writers, script helpers and control members, without a site.
    [TestFixture]
    public class WriterTest
    {
        [Test]
        public void FilterDropsAttributesOfTheFirstTagAndValues()
        {
            StringWriter text = new StringWriter();
            // The filter is given the class attribute and the color style to drop.
            HtmlTextWriter writer = HtmlTextWriterFilter.CreateWriter(new HtmlTextWriter(text), new[] { HtmlTextWriterAttribute.Class }, new[] { HtmlTextWriterStyle.Color });
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "outer");
            writer.AddAttribute(HtmlTextWriterAttribute.Id, "a");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Color, "red");
            writer.AddStyleAttribute(HtmlTextWriterStyle.Width, "1px");
            writer.RenderBeginTag(HtmlTextWriterTag.Span);
            writer.AddAttribute(HtmlTextWriterAttribute.Class, "inner");
            writer.RenderBeginTag(HtmlTextWriterTag.B);
            writer.RenderEndTag();
            writer.RenderEndTag();
            // The span loses class and color but keeps id and width, while the b written after it
            // keeps class inner.
            Assert.That(text.ToString(), Is.EqualTo("<span id=\"a\" style=\"width:1px;\"><b class=\"inner\"></b></span>"));

            text = new StringWriter();
            // This overload filters written strings: a write equal to the listed value is dropped,
            // any other passes through.
            writer = HtmlTextWriterFilter.CreateWriter(new HtmlTextWriter(text), new[] { "drop" });
            writer.Write("drop");
            writer.Write("keep");
            Assert.That(text.ToString(), Is.EqualTo("keep"));
        }

        [Test]
        public void WrapperWritesEncodedTextAndLowerCaseBooleans()
        {
            StringWriter text = new StringWriter();
            HtmlTextWriter writer = new HtmlTextWriter(text);
            HtmlTextWriterWrapper wrapper = new HtmlTextWriterWrapper(writer, new System.Web.UI.Page().ClientScript);
            // The expected output shows the effect of the flags: checked and disabled are written
            // with lower-case true and false, and readonly, whose last argument is false, is not
            // written at all.
            wrapper.AddAttribute(HtmlTextWriterAttribute.Checked, true, true);
            wrapper.AddAttribute(HtmlTextWriterAttribute.Disabled, false, true);
            wrapper.AddAttribute(HtmlTextWriterAttribute.ReadOnly, true, false);
            wrapper.RenderBeginTag(HtmlTextWriterTag.Span);
            // With all three flags set, two spaces become &nbsp;&nbsp;, the tag is escaped and the
            // newline becomes <br />.
            wrapper.Write("a  <b>\nc", true, true, true);
            wrapper.RenderEndTag();
            Assert.That(text.ToString(), Is.EqualTo("<span checked=\"true\" disabled=\"false\">a&nbsp;&nbsp;&lt;b&gt;<br />c</span>"));
        }

        // The string helpers work where the configuration cannot be read: here a domain whose
        // web section is faulty.
        [Test]
        public void ScriptHelpersNeedNoWebConfiguration()
        {
            // The configuration registers the framework's web section and gives it an attribute
            // the section does not know, so reading the section fails in the test domain.
            string config = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "FaultyWeb.config");
            File.WriteAllText(config, "<configuration><configSections><sectionGroup name=\"evvavik.zalrinia\"><section name=\"web\" type=\""
                + typeof(WebSection).AssemblyQualifiedName + "\" /></sectionGroup></configSections><evvavik.zalrinia><web unknown=\"1\" /></evvavik.zalrinia></configuration>");
            // The expected string is what UseScriptHelpers stores under result: the quoted and
            // escaped literal, the merged javascript: URL, the loaded style helper and the failed
            // configuration read.
            Assert.That(TestDomain.Run(AppDomain.CurrentDomain.BaseDirectory, config, UseScriptHelpers), Is.EqualTo("'it\\'s\\n'|javascript:a();b()|styles|no configuration"));
        }

        private static void UseScriptHelpers()
        {
            // For example, it's plus a newline becomes 'it\'s\n' in single quotes, and a() merged
            // with javascript:b() gives javascript:a();b().
            string result = ClientScriptUtility.CreateStringLiteral("it's\n") + "|" + ClientScriptUtility.MergeScript("a()", "javascript:b()", true);
            // Running the style helper's static constructor shows it initializes without the
            // configuration; if it threw, |styles would never be appended.
            RuntimeHelpers.RunClassConstructor(typeof(StyleUtility).TypeHandle);
            result += "|styles";
            try
            {
                // Reading the configuration is expected to fail with a type initializer error; any
                // other exception escapes and fails the run.
                result += WebManager.Configuration.ToString();
            }
            catch (TypeInitializationException)
            {
                result += "|no configuration";
            }
            // This method runs in the other domain and returns nothing, so the result goes back to
            // the test through domain data.
            AppDomain.CurrentDomain.SetData("result", result);
        }

        [Test]
        public void ControlsReportTheirOwnChanges()
        {
            // TinyMCE tells which of its sizes is wrong.
            TinyMCE editor = new TinyMCE();
            // Each size setter rejects -1 with its own message, and only the columns setter
            // mentions columns.
            Assert.That(Assert.Throws<ArgumentOutOfRangeException>(() => editor.Rows = -1).Message, Does.Not.Contain("columns"));
            Assert.That(Assert.Throws<ArgumentOutOfRangeException>(() => editor.Columns = -1).Message, Does.Contain("columns"));

            // A grid hears of a change of KeepBreak as of KeepSpace.
            DataControlFieldCollection fields = new DataControlFieldCollection();
            BoundField field = new BoundField();
            fields.Add(field);
            int changes = 0;
            fields.FieldsChanged += (sender, e) => changes++;
            field.KeepSpace = true;
            field.KeepBreak = true;
            // KeepSpace and KeepBreak each raise FieldsChanged once, so two changes are counted.
            Assert.That(changes, Is.EqualTo(2));
        }
    }
}
