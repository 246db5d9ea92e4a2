/*
 * Form model for creating the first administrator. User name and password are required, and the
 * password must be at least 8 characters, with German error messages. The display name is optional
 * and may stay null.
 */
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Account;

/// <summary>The first local administrator, created while no account exists.</summary>
public sealed class FirstRunSetupViewModel
{
    [Required(ErrorMessage = "Bitte geben Sie einen Benutzernamen ein.")]
    [Display(Name = "Benutzername")]
    public string UserName { get; set; } = string.Empty;

    [Required(ErrorMessage = "Bitte geben Sie ein Passwort ein.")]
    [MinLength(8, ErrorMessage = "Das Passwort muss mindestens 8 Zeichen lang sein.")]
    [DataType(DataType.Password)]
    [Display(Name = "Passwort")]
    public string Password { get; set; } = string.Empty;

    [Display(Name = "Anzeigename")]
    public string? DisplayName { get; set; }
}
