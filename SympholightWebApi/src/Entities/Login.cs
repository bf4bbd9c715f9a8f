/*
 * Login credentials bound from a request. Both fields are writable and marked Required for model
 * validation.
 */
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace SympholightWebApi.Entities
{
    public class Login
    {
        [Required]
        [ReadOnly(false)]
        public string Username { get; set; }

        [Required]
        [ReadOnly(false)]
        public string Password { get; set; }
    }
}
