/*
 * Plain data classes for a response holding a status and a list of Personagem records; public
 * parameterless constructors and settable properties let a serializer fill them by name.
 */
using System.Collections.Generic;

namespace WpfApp1.Models
{
    public class ApiResponse
    {
        public string status { get; set; }
        /// <summary>
        /// Nothing initializes this list, so it stays null when unset.
        /// </summary>
        public List<Personagem> personagens { get; set; }

        public ApiResponse() { }
    }

    public class Personagem
    {
        public string nome { get; set; }
        public int level { get; set; }
        public string classe { get; set; }
        public string servidor { get; set; }
        public string status { get; set; }

        public Personagem() { }
    }
}
