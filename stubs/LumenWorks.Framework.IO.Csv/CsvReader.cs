// Stand-in for the LumenWorks CSV reader (LumenWorks.Framework.IO.Csv), which no package
// registry serves. Only the members GroupStep.GroupStepFromCSV calls; the parsing itself is
// handed on to CsvHelper.
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using CsvHelper.Configuration;

namespace LumenWorks.Framework.IO.Csv
{
    public enum MissingFieldAction
    {
        ParseError,
        ReplaceByEmpty
    }

    /// <summary>
    /// Enumerates the records of a CSV text as string arrays. Blank lines are skipped. With
    /// ReplaceByEmpty, a record shorter than the first one is padded with "" up to its length;
    /// otherwise it is returned as it is.
    /// </summary>
    public class CsvReader : IEnumerable<string[]>
    {
        private readonly TextReader _reader;
        private readonly bool _hasHeaders;

        public CsvReader(TextReader reader, bool hasHeaders)
        {
            _reader = reader;
            _hasHeaders = hasHeaders;
        }

        public MissingFieldAction MissingFieldAction { get; set; }

        public IEnumerator<string[]> GetEnumerator()
        {
            var configuration = new CsvConfiguration(CultureInfo.InvariantCulture)
            {
                HasHeaderRecord = _hasHeaders,
                IgnoreBlankLines = true
            };
            using (var parser = new CsvHelper.CsvParser(_reader, configuration))
            {
                int? fieldCount = null;
                if (_hasHeaders && parser.Read()) fieldCount = parser.Record.Length;
                while (parser.Read())
                {
                    var record = parser.Record;
                    fieldCount = fieldCount ?? record.Length;
                    if (record.Length < fieldCount && MissingFieldAction == MissingFieldAction.ReplaceByEmpty)
                    {
                        var padded = new string[fieldCount.Value];
                        record.CopyTo(padded, 0);
                        for (var i = record.Length; i < padded.Length; i++) padded[i] = "";
                        record = padded;
                    }
                    yield return record;
                }
            }
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
