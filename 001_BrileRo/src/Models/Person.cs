/*
 * Holds a person's first and last name as two separate strings.
 */
namespace BrileRo.Models
{
    public class Person
    {
        public string FirstName { get; set; }
        public string LastName { get; set; }
    }
}
