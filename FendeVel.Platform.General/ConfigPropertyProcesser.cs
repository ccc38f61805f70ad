/*
 * Copies two process-wide switches, braces off and quotes on by default, onto each ConfigProperty
 * passed to Process; these set how that node's value is wrapped in property strings.
 */
namespace FendeVel.Platform.General
{
    public class ConfigPropertyProcesser: IProcesser<ConfigProperty>
    {
        static bool s_useBraces = false;
        public static bool UseBraces
        {
            get { return s_useBraces; }
            set { s_useBraces = value; }
        }
        static bool s_useQuotes = true;
        public static bool UseQuotes
        {
            get { return s_useQuotes; }
            set { s_useQuotes = value; }
        }

        public void Process(ConfigProperty element)
        {
            element.UseBraces = UseBraces;
            element.UseQuotes = UseQuotes;
        }
    }
    
}
