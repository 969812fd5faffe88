using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ACS800DatabaseInitializer;
using ACS800Library.Enums;
using Xunit;

namespace ACS800.Tests
{
    public class DatabaseInitializerTests
    {
        [Fact]
        public void StopsAtTheFirstFailedStepAndLogsItsError()
        {
            // The log file already exists before the run. The filter below keeps only INFO and
            // ERROR lines, so this text is never compared.
            File.WriteAllText("DatabaseInitialization.log", "left from an earlier run");
            // Runs the initializer's own entry point with no arguments. The expected log shows it
            // stopping at the first failing step.
            typeof(DatabaseService).Assembly.EntryPoint.Invoke(null, new object[] { new string[0] });

            string[] log = File.ReadAllLines("DatabaseInitialization.log").Where(l => l.StartsWith("INFO") || l.StartsWith("ERROR")).ToArray();
            Assert.Equal(new[]
            {
                "INFO : Creating instance", "ERROR : Error creating instance",
            }, log);
        }

        [Fact]
        public void SeedDataGivesEveryParameterAValueAndCoversWhatTheProgramLooksUp()
        {
            foreach (object[] statement in DatabaseScripts.SeedData)
            {
                // Each statement is the SQL text followed by one value per @pN placeholder. For
                // example, "@p0, @p1" gives two matches and an array of length 3.
                int parameters = Regex.Matches((string)statement[0], @"@p\d+").Count;
                Assert.Equal(parameters, statement.Length - 1);
            }

            // Sequence equality makes the order matter: the seed rows must list the enum names in
            // declaration order.
            Assert.Equal(Enum.GetNames(typeof(EventLogSourceTypes)),
                DatabaseScripts.SeedData.Where(s => ((string)s[0]).Contains("tbl_EventLogSourceTypes")).Select(s => (string)s[1]));
            Assert.Equal(new[] { 0, 1, 2, 1110 },
                DatabaseScripts.SeedData.Where(s => ((string)s[0]).Contains("tbl_Devices")).Select(s => (int)s[2]));
            // Distinct keeps first-seen order, so these types must first appear in this order.
            Assert.Equal(new[] { "short", "ushort", "uint", "float", "bool" },
                DatabaseScripts.SeedData.Where(s => ((string)s[0]).Contains("tbl_DataPoints")).Select(s => (string)s[5]).Distinct());
        }
    }
}
