/*
 * Declares an argument class through attributes: short names, a required option, a flag, a dashed
 * long name and an unnamed list. It checks that the parser fills that class from an argument array
 * or from a raw command line. It also checks that usage text is built from the descriptions, with
 * and without a width, and that parse errors name the offending argument.
 */
using System;
using ComponentDescription = System.ComponentModel.DescriptionAttribute;
using EvvaVik.ZalriNia.Framework.Diagnostics;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Core
{
    [ComponentDescription("Copies files.")]
    public class CopyArguments
    {
        /// <summary>
        /// Required as an option and as a value: leaving out -o names --output in the error, and -o
        /// with nothing after it names -o.
        /// </summary>
        [CommandLineArgumentMember(ArgumentShortName = "o", IsRequiredOption = true, IsRequired = true)]
        [ComponentDescription("Output file.")]
        public string Output;

        [CommandLineArgumentMember(ArgumentShortName = "v")]
        public bool Verbose;

        /// <summary>
        /// No name is given, so the field RetryCount is spelled --retry-count.
        /// </summary>
        [CommandLineArgumentMember]
        public int RetryCount;

        /// <summary>
        /// The empty name gathers the unnamed arguments, which usage text leaves out.
        /// </summary>
        [CommandLineArgumentMember("")]
        [ComponentDescription("Input files.")]
        public string[] Files;
    }

    [TestFixture]
    public class CommandLineTest
    {
        // Parse from an argument array and from a raw command line; CreateUsage with and without a width.
        [Test]
        public void ParseAndUsage()
        {
            // -vo bundles the flag v with o, which takes the next element out.txt; after -- the
            // rest, -b included, counts as unnamed.
            var parsed = CommandLineArgumentParser.Parse<CopyArguments>(new[] { "-vo", "out.txt", "--retry-count=3", "a", "--", "-b" });
            Assert.AreEqual("out.txt", parsed.Output);
            Assert.IsTrue(parsed.Verbose);
            Assert.AreEqual(3, parsed.RetryCount);
            CollectionAssert.AreEqual(new[] { "a", "-b" }, parsed.Files);

            // Double quotes group words and a backslash escapes a quote, which gives the files x"y
            // and c d.
            parsed = CommandLineArgumentParser.Parse<CopyArguments>("--output=\"my file\" x\\\"y \"c d\"");
            Assert.AreEqual("my file", parsed.Output);
            Assert.IsFalse(parsed.Verbose);
            CollectionAssert.AreEqual(new[] { "x\"y", "c d" }, parsed.Files);

            // The unnamed argument is not listed as "--[=VALUE]".
            var nl = Environment.NewLine;
            // Without a width, each description follows on its own line after a tab, and
            // RetryCount, which is not required, shows [=VALUE].
            Assert.AreEqual("Copies files." + nl + "  -o, --output=VALUE" + nl + "\t(Required) Output file." + nl + "  -v, --verbose" + nl + "  --retry-count[=VALUE]" + nl,
                CommandLineArgumentParser.CreateUsage(typeof(CopyArguments)));
            // With width 45 the option column is padded to 29 characters, and (Required) and
            // Output file. land on separate lines; only the text before the -v entry is compared.
            Assert.AreEqual("Copies files." + nl + "  -o, --output=VALUE".PadRight(29) + "(Required)" + nl + new string(' ', 29) + "Output file." + nl,
                CommandLineArgumentParser.CreateUsage<CopyArguments>(45).Split(new[] { "  -v" }, StringSplitOptions.None)[0]);
        }

        // Error path: the parser error names the argument.
        [Test]
        public void ParserErrorNamesArgument()
        {
            // An option the class does not declare is refused even after a valid -o.
            var ex = Assert.Throws<CommandLineArgumentException>(() => CommandLineArgumentParser.Parse<CopyArguments>(new[] { "-o", "x", "--bogus" }));
            StringAssert.Contains("--bogus", ex.Message);
            ex = Assert.Throws<CommandLineArgumentException>(() => CommandLineArgumentParser.Parse<CopyArguments>(new[] { "-v", "-o" }));
            StringAssert.Contains("-o", ex.Message);
            // {x} is not an int, and the error quotes the whole argument.
            ex = Assert.Throws<CommandLineArgumentException>(() => CommandLineArgumentParser.Parse<CopyArguments>("-o x --retry-count={x}"));
            StringAssert.Contains("--retry-count={x}", ex.Message);
            // -v alone leaves the required --output missing.
            ex = Assert.Throws<CommandLineArgumentException>(() => CommandLineArgumentParser.Parse<CopyArguments>("-v"));
            StringAssert.Contains("--output", ex.Message);
        }
    }
}
