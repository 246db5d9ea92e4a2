/*
 * Model of the login page. It carries the posted credentials, which are both required, and what
 * the page shows: the address to return to, an error text, and whether Windows sign-in and
 * first-run setup are offered.
 */
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Account;

/// <summary>The login form and the options shown beside it.</summary>
public sealed class LoginViewModel
{
    public string? ReturnUrl { get; set; }

    [Required(ErrorMessage = "Bitte geben Sie einen Benutzernamen ein.")]
    [Display(Name = "Benutzername")]
    public string UserName { get; set; } = string.Empty;

    [Required(ErrorMessage = "Bitte geben Sie das Passwort ein.")]
    [DataType(DataType.Password)]
    [Display(Name = "Passwort")]
    public string Password { get; set; } = string.Empty;

    public string? ErrorMessage { get; set; }

    public bool IsWindowsLoginAvailable { get; set; }

    public bool IsFirstRunAvailable { get; set; }
}
