using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Web.Profile;
using NUnit.Framework;

namespace EvvaVik.ZalriNia.Framework.Tests.Web.Security
{
    [TestFixture]
    public class CommonDbProfileProviderTest
    {
        [OneTimeSetUp]
        public void CreateTables()
        {
            SecurityDatabase.Create();
        }

        [Test]
        public void PropertiesAreSavedAndReadBack()
        {
            SQLiteProfileProvider provider = new SQLiteProfileProvider();
            provider.Initialize(null, new NameValueCollection { { "connectionStringName", "security" }, { "sqlTemplatePath", SecurityDatabase.TemplatePath } });
            SettingsPropertyCollection properties = new SettingsPropertyCollection();
            properties.Add(new SettingsProperty("Color", typeof(string), provider, false, "none", SettingsSerializeAs.String, null, false, false));
            SettingsContext ann = new SettingsContext { { "UserName", "ann" } };

            SettingsPropertyValueCollection values = provider.GetPropertyValues(ann, properties);
            Assert.That(values["Color"].PropertyValue, Is.EqualTo("none"));
            values["Color"].PropertyValue = "green";
            provider.SetPropertyValues(ann, values);
            Assert.That(provider.GetPropertyValues(ann, properties)["Color"].PropertyValue, Is.EqualTo("green"));
            Assert.That(provider.GetPropertyValues(new SettingsContext { { "UserName", "bob" } }, properties)["Color"].PropertyValue, Is.EqualTo("none"));

            int total;
            Assert.Throws<ArgumentException>(() => provider.FindProfilesByUserName(ProfileAuthenticationOption.All, String.Empty, 0, 10, out total));
            Assert.Throws<ArgumentOutOfRangeException>(() => provider.GetAllProfiles(ProfileAuthenticationOption.All, 0, 0, out total));
        }
    }
}
