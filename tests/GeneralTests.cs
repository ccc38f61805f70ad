/*
 * Covers the general helpers: ConfigProperty parsing and rendering of KEY=value lists,
 * ConfigHelper merging, Chameleon property objects built from a Specification, flag and comparison
 * utilities, string formatting and password masking, ID generation, and string encryption. The
 * tests are independent and each one builds its own inputs. Outputs are compared as literal
 * strings, so the tests pin down exact spacing, trailing separators and case.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Xml.Serialization;
using FendeVel.Platform.General;
using Xunit;

namespace FendeVel.Tests
{
    public class GeneralTests
    {
        [Fact]
        public void ConfigPropertyParsesFindsEditsAndRenders()
        {
            // Entries are split on semicolons and parentheses nest a sub-list; the nested CONOPTS
            // group counts as a single entry, which gives three top-level entries.
            var config = new ConfigProperty { Value = "DRIVER=ORACLE; CONOPTS=(PORT=1521;HOST=db); PWD= secret " };
            Assert.Equal(3, config.Count);
            Assert.Equal("ORACLE", config.ValueOf("DRIVER"));
            Assert.Equal("1521", config.Get("CONOPTS").Get("PORT").Value);
            Assert.True(config.Contains("CONOPTS", "HOST"));

            config.Set("DRIVER", "MYSQL");
            config.Add("TRACE", "ALL");
            config.Remove("PWD");
            var kept = new ConfigProperty { Value = "A=1; B=2; C=3" };
            // RemoveNot keeps only the named key. Every rendered entry, including the last, ends
            // with "; ".
            kept.RemoveNot("B");
            Assert.Equal("B=2; ", kept.ToPropertyString());
            // AddFrom appends the entries that GetAll returns for TRACE to the end of the list.
            kept.AddFrom(config.GetAll("TRACE"));
            Assert.Equal("B=2; TRACE=ALL; ", kept.ToPropertyString());
            // Nested groups render inside parentheses with the same trailing separator. PWD is
            // gone, DRIVER keeps its place, and TRACE is appended at the end.
            Assert.Equal("DRIVER=MYSQL; CONOPTS=(PORT=1521; HOST=db; ); TRACE=ALL; ", config.ToPropertyString());
            // The XML form uses each key as an element name, wrapped in a root tag with an empty
            // name.
            Assert.Equal("<><DRIVER>MYSQL</DRIVER><CONOPTS><PORT>1521</PORT><HOST>db</HOST></CONOPTS><TRACE>ALL</TRACE></>", config.ToXMLString());

            var original = new ConfigProperty { Value = "DRIVER=ORACLE; GONE=1" };
            // SetFlagsFromOriginal compares against the original: DRIVER exists there, so it
            // renders as SET, and keys absent from it render as ADD. GONE is re-added marked
            // Remove and renders as DROP. Nested values appear as quoted items in parentheses.
            ConfigHelper.SetFlagsFromOriginal(config, original);
            config.Add(new ConfigProperty("GONE", "1") { State = ConfigState.Remove });
            Assert.Equal("SET DRIVER 'MYSQL', ADD CONOPTS (PORT '1521', HOST 'db'), ADD TRACE 'ALL', DROP GONE", config.ToBNFString());
        }

        [Fact]
        public void ConfigPropertyQuotesBracesAndPasswords()
        {
            var config = new ConfigProperty();
            // The UID value keeps its leading and trailing spaces when rendered.
            config.Add("UID", " me ", true);
            config.Add("PWD", "abc");
            config.Add("ADDRESS", "host:1");
            config.Get("ADDRESS").UseBraces = true;
            // ToPropertyString(false, true) masks PWD as ***, and UseBraces wraps ADDRESS in
            // braces.
            Assert.Equal("UID= me ; PWD=***; ADDRESS={host:1}; ", config.ToPropertyString(false, true));
            // Masking matches the key in any case and keeps the key's own spelling in the output.
            Assert.Equal("pwd=***; ", new ConfigProperty { Value = "pwd=abc" }.ToPropertyString(false, true));
            Assert.Equal("Pwd=***; ", new ConfigProperty("Pwd", "abc").ToPropertyString(false, true));
            // SetAll with ConfigPropertyProcesser switches every value to double quotes, replacing
            // the braces, and the default render shows the real password.
            ConfigHelper.SetAll(config, new ConfigPropertyProcesser());
            Assert.Equal("UID=\" me \"; PWD=\"abc\"; ADDRESS=\"host:1\"; ", config.ToPropertyString());
        }

        [Fact]
        public void ConfigHelperMergesCleansAndListsKeys()
        {
            var config = new ConfigProperty { Value = "A=1; B=2" };
            // SetValues overwrites B and adds C, while A stays in place.
            ConfigHelper.SetValues(config, new ConfigProperty { Value = "B=3; C=4" });
            Assert.Equal("A=1; B=3; C=4; ", config.ToPropertyString());
            // GetKeys writes a comma after every key, including the last.
            Assert.Equal("A,B,C,", ConfigHelper.GetKeys(config));

            config.Add(new ConfigProperty("EMPTY", ""));
            // CleanVerify reports one, for the single entry with an empty value.
            Assert.Equal(1, ConfigHelper.CleanVerify(config));
            // ProcessText normalises loose input: it trims, adds spaces and trailing separators,
            // and closes the nested group with its own separator. Blank input yields an empty
            // string.
            Assert.Equal("X=1; Y=(Z=2; ); ", ConfigHelper.ProcessText(" X=1;Y=(Z=2) "));
            Assert.Equal(string.Empty, ConfigHelper.ProcessText("   "));
        }

        [Fact]
        public void ConfigStateAliasesRenderAsTheirStates()
        {
            // The alias states are the same enum values, so Modify and Update equal Read, and
            // Remove and Removed equal Drop.
            Assert.Equal(ConfigState.Read, ConfigState.Modify);
            Assert.Equal(ConfigState.Read, ConfigState.Update);
            Assert.Equal(ConfigState.Drop, ConfigState.Remove);
            Assert.Equal(ConfigState.Drop, ConfigState.Removed);
        }

        /// <summary>
        /// Builds two properties: an int Width with default 10 in category Size, and a Title with
        /// only a string default.
        /// </summary>
        private static Specification MakeSpec()
        {
            var spec = new Specification("Options");
            spec.Properties.Add(new SpecificationProperty { Name = "Width", Label = "Width", DataType = typeof(int), DefaultValue = 10, Category = "Size" });
            spec.Properties.Add(new SpecificationProperty { Name = "Title", Label = "Title", DefaultValue = "none" });
            return spec;
        }

        [Fact]
        public void ChameleonAppliesConfigAndWritesBackChanges()
        {
            var chameleon = new Chameleon(MakeSpec());
            // The returned ConfigProperty holds only the entries with no matching spec property.
            // The applied Width=20 counts as a starting value, so nothing is listed as changed.
            ConfigProperty other = ChamHelper.SetValues(chameleon, new ConfigProperty { Value = "Width=20; Extra=x" }, true);
            Assert.Equal("Extra=x; ", other.ToPropertyString());
            Assert.Empty(chameleon.ToChangedList());

            // TypeDescriptor exposes one descriptor per spec property, and Width reads back as an
            // int.
            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(chameleon);
            Assert.Equal(2, props.Count);
            Assert.Equal(20, props["Width"].GetValue(chameleon));
            props["Title"].SetValue(chameleon, "Report");
            // The string "10" is converted to int for Width. Because it differs from the loaded
            // 20, Width joins Title in the changed list.
            props["Width"].SetValue(chameleon, "10");
            Assert.Equal(new[] { "Title", "Width" }, chameleon.ToChangedList().ConvertAll(p => p.Name));

            var config = new ConfigProperty { Value = "Width=20; Extra=x" };
            // Writing back into the config keeps Extra and adds Title, while Width, now at its
            // default of 10, no longer appears.
            ChamHelper.SetValues(config, chameleon);
            Assert.Equal("Extra=x; Title=Report; ", config.ToPropertyString());
            // ProcessOther drops keys the chameleon knows (Width), the excluded Extra, and the
            // empty value, leaving only Extra2.
            Assert.Equal("Extra2=y; ", ChamHelper.ProcessOther("Width=3; Extra=x; Extra2=y; Empty=", chameleon, "Extra"));
            // ChameleonPropertyAllIncluder lists Width even though it equals its default.
            Assert.Equal("Title=Report; Width=10; ", ChamHelper.ToPropertyString(chameleon.ToList(new ChameleonPropertyAllIncluder())));
        }

        [Fact]
        public void SpecificationRoundTripsThroughXml()
        {
            // For the asserts below to pass, the XmlSerializer round trip must keep DataType as a
            // Type and DefaultValue as an int.
            var serializer = new XmlSerializer(typeof(Specification));
            var writer = new StringWriter();
            serializer.Serialize(writer, MakeSpec());
            var spec = (Specification)serializer.Deserialize(new StringReader(writer.ToString()));
            SpecificationProperty width = spec.FindByName("Width");
            Assert.Equal(typeof(int), width.DataType);
            Assert.Equal(10, width.DefaultValue);
            Assert.Equal("Size", width.Category);
            // FindByLabel returns null when no label matches.
            Assert.Null(spec.FindByLabel("nothing"));
        }

        [Fact]
        public void FlagsSortingAndComparisons()
        {
            // IsSet needs every bit of the mask to be set, AreAnySet needs only one, and Toggle
            // flips the given bits.
            var flags = new FlagState<TextFormat>(TextFormat.UpperCase);
            flags.Set(TextFormat.AddWhiteSpace);
            Assert.True(flags.IsSet(TextFormat.UpperCase | TextFormat.AddWhiteSpace));
            flags.Toggle(TextFormat.UpperCase);
            Assert.False(flags.IsSet(TextFormat.UpperCase));
            Assert.True(flags.AreAnySet(TextFormat.UpperCase | TextFormat.AddWhiteSpace));
            // The plain form counts set bits: 5 has two.
            var plain = new FlagState(5);
            Assert.Equal(2, plain.Count);
            var all = new FlagState();
            all.SetAll();
            // Copying State from an all-set instance gives Value uint.MaxValue and an object that
            // compares equal.
            var read = new FlagState { State = all.State };
            Assert.Equal(uint.MaxValue, read.Value);
            Assert.True(read.Equals((object)all));

            // SortedValues orders entries by value, not by key.
            var dict = new ValueSortedDictionary<int, string> { { 1, "b" }, { 2, "a" }, { 3, "c" } };
            Assert.Equal(new[] { "a", "b", "c" }, dict.SortedValues);

            Assert.True(new ItemDescriptor("a", "x") < new ItemDescriptor("b", "x"));
            // Compare treats null as below any value and compares numbers as numbers, so 2 sorts
            // below 10.
            Assert.Equal(0, DataHelper.Compare(null, null));
            Assert.True(DataHelper.Compare(2, 10) < 0);
            Assert.True(DataHelper.Compare(null, 1) < 0);
            // VerifyValue converts text to the target type, and enums parse by member name. Bad
            // input falls back to a default: 0 for int and a fixed early date for DateTime.
            Assert.Equal(7, DataHelper.VerifyValue(typeof(int), "7"));
            Assert.Equal(0, DataHelper.VerifyValue(typeof(int), "x"));
            Assert.Equal(TextFormat.LowerCase, DataHelper.VerifyValue(typeof(TextFormat), "LowerCase"));
            Assert.Equal(new DateTime(1900, 1, 1), DataHelper.VerifyValue(typeof(DateTime), "junk"));
        }

        [Fact]
        public void StringUtilFormatsParsesAndObscures()
        {
            // DelimitedLowerTitle splits at case changes and lower-cases the words. NameCase
            // capitalises only the first letter. Combined flags apply together, upper-casing and
            // removing the underscore and the space.
            Assert.Equal("data service", StringUtil.FormatString("DataService", TextFormat.DelimitedLowerTitle));
            Assert.Equal("Createtable", StringUtil.FormatString("CREATETABLE", TextFormat.NameCase));
            Assert.Equal("ABC", StringUtil.FormatString("a_b c", TextFormat.UpperCase | TextFormat.RemoveUnderScore | TextFormat.RemoveWhiteSpace));
            // FromString matches enum names in any case and returns the fallback when none match.
            // TryParse on empty text returns false and leaves the ref value unchanged.
            Assert.Equal(TextFormat.LowerCase, StringUtil.FromString("lowercase", TextFormat.None));
            Assert.Equal(TextFormat.None, StringUtil.FromString("nothing", TextFormat.None));
            TextFormat format = TextFormat.UpperCase;
            Assert.False(StringUtil.TryParse("", ref format));
            Assert.Equal(TextFormat.UpperCase, format);
            Assert.Equal("a,b", StringUtil.ListToDelimited(new List<string> { "a", "b" }, ','));
            // ObscureValue replaces the named key's value with eight asterisks whatever its
            // length, and matches the key in any case. Braced values with a doubled }} and quoted
            // values containing ; are consumed whole.
            Assert.Equal("UID=me;pwd=********;X=1", StringUtil.ObscureValue("UID=me;pwd=secret;X=1", "PWD"));
            Assert.Equal("PWD=********;X=1", StringUtil.ObscureValue("PWD={pa}}ss};X=1", "PWD"));
            Assert.Equal("PWD=********;", StringUtil.ObscureValue("PWD=\"se cr;et\";", "PWD"));
            // Without the third argument, the quoted form is left as it is. With true, the quoted
            // value is masked, even with a doubled quote inside.
            Assert.Equal("xset sharedloginpassword 'secret'", StringUtil.ObscureValue("xset sharedloginpassword 'secret'", "SHAREDLOGINPASSWORD"));
            Assert.Equal("XSET SHAREDLOGINPASSWORD '********', X", StringUtil.ObscureValue("XSET SHAREDLOGINPASSWORD 'A''B', X", "SHAREDLOGINPASSWORD", true));
        }

        [Fact]
        public void IdGeneratorWrapsAndEncryptRoundTrips()
        {
            // IDs run from the first bound up to just below the second, then wrap: with 5 and 7
            // the generator gives 5, 6, then 5 again.
            var gen = new IDGenerator(5, 7);
            Assert.Equal(new[] { 5, 6, 5 }, new[] { gen.NextID, gen.NextID, gen.NextID });
            // The shared InternalGen hands out IDs of 500 or above.
            Assert.True(IDGenerator.InternalGen.NextID >= 500);

            // The cipher differs from the input, and DecryptString restores it even with a
            // semicolon inside. An empty string round-trips to empty.
            string cipher = Encrypt.EncryptString("pa;ss");
            Assert.NotEqual("pa;ss", cipher);
            Assert.Equal("pa;ss", Encrypt.DecryptString(cipher));
            Assert.Equal(string.Empty, Encrypt.DecryptString(Encrypt.EncryptString("")));
        }
    }
}
