using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace elrodor.Parsers
{
    /// <summary>
    /// Splits the text read from the gauge into the blocks of the template: the header, the measurement lines
    /// (data) and the statistics that follow them.
    /// </summary>
    public class TemplateParser
    {
        private List<string> header = new List<string>();
        private List<string> measurements = new List<string>();
        private List<string> statistics = new List<string>();

        /// <summary>
        /// Cuts the data into trimmed, non-empty lines. The lines before the first measurement line are the
        /// header; after it, measurement lines are data and the others statistics.
        /// </summary>
        /// <param name="data"></param>
        public TemplateParser(string data)
        {
            foreach (string rawLine in data.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None))
            {
                string line = rawLine.Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                if (IsMeasurement(SplitByEmptySpace(line)[0]))
                {
                    measurements.Add(line);
                }
                else if (measurements.Count == 0)
                {
                    header.Add(line);
                }
                else
                {
                    statistics.Add(line);
                }
            }
        }

        public List<string> GetContentPlaceholderHeader()
        {
            return header;
        }

        public List<string> GetContentPlaceholderData()
        {
            return measurements;
        }

        public List<string> GetContentPlaceholderStatistics()
        {
            return statistics;
        }

        public bool IsMeasurementsEmpty()
        {
            return measurements.Count == 0;
        }

        /// <summary>
        /// Returns the tokens of the line, split at any run of spaces or tabs.
        /// </summary>
        /// <param name="line"></param>
        /// <returns></returns>
        public string[] SplitByEmptySpace(string line)
        {
            return line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
        }

        /// <summary>
        /// The gauge writes "." as the decimal point, so numbers are read with the invariant culture.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsANumber(string token)
        {
            return Double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out _);
        }

        /// <summary>
        /// A measurement starts with its sequence number, which holds digits only.
        /// </summary>
        /// <param name="token"></param>
        /// <returns></returns>
        public bool IsMeasurement(string token)
        {
            return token.Length > 0 && token.All(c => c >= '0' && c <= '9');
        }

        public bool IsOffset(string line)
        {
            return line.StartsWith("Offset", StringComparison.OrdinalIgnoreCase);
        }

        public bool HasLimits()
        {
            return header.Any(line => line.StartsWith("Limit", StringComparison.OrdinalIgnoreCase));
        }
    }
}
