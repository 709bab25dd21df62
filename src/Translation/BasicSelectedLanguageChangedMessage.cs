/*
 * Carries a newly chosen language code; the public constructor always sets UserLogged to false,
 * while subclasses can pass true through the protected one.
 */
namespace Sydenor.Translation
{
    public class BasicSelectedLanguageChangedMessage
    {
        public string SelectedLanguage { get; }
        public bool UserLogged { get; }
        
        public BasicSelectedLanguageChangedMessage(string selectedLanguage) : this(selectedLanguage, false)
        {
        }

        protected BasicSelectedLanguageChangedMessage(string selectedLanguage, bool userLogged)
        {
            UserLogged = userLogged;
            SelectedLanguage = selectedLanguage;
        }
    }
}
