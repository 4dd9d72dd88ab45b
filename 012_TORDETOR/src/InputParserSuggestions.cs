using System;
using System.Collections;
using System.Collections.Generic;

namespace TORDETOR
{
    /// <summary>
    /// Read-only view over a suggestion query: the luggage tag, the conversation thread or the
    /// addresses to look locations up by. Missing values read as empty.
    /// </summary>
    public class InputParserSuggestions
    {
        private readonly Hashtable _inputParams;

        public InputParserSuggestions(Hashtable inputParams)
        {
            _inputParams = inputParams;
        }

        /// <summary>
        /// Upper-cased, as locations store it.
        /// </summary>
        public string LuggageTag => InputParser.GetValueByName(_inputParams, "LuggageTag").ToUpperInvariant();

        public string ConversationThread => InputParser.GetValueByName(_inputParams, "ConversationThread");

        public string Actors => InputParser.GetValueByName(_inputParams, "Actors");

        /// <summary>
        /// Splits on pipe, semicolon and space, as InputParserLocations does.
        /// </summary>
        public List<string> GetActors()
        {
            return string.IsNullOrEmpty(Actors) ? new List<string>() : new List<string>(Actors.Split(new[] { '|', ';', ' ' }, StringSplitOptions.RemoveEmptyEntries));
        }
    }
}
