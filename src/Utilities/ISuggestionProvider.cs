/*
 * Contract for typing suggestions: query by typed text with a cap, list all, record used.
 */
using System.Collections.Generic;

namespace SelleVan.Utilities {
    public interface ISuggestionProvider {

        IList<string> GetSuggestions(string typedString, int maxResult);

        IList<string> GetSuggestions();

        void AddSuggestion(string usedSuggestion);

    }
}
