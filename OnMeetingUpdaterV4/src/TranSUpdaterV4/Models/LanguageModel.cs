/*
 * A culture code paired with its display name, used by Constants.Languages.
 */
namespace TranSUpdaterV4.Models
{
    public class LanguageModel
    {
        public string Code { get; set; }

        public string Name { get; set; }

        public LanguageModel(string code, string name)
        {
            Code = code;
            Name = name;
        }
    }
}
