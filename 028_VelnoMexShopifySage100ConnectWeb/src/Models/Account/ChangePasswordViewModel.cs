/*
 * Form model for a user changing their own password. Both fields are required and the new password
 * must be at least 8 characters, with German error messages. Nothing compares the new password
 * with the current one.
 */
using System.ComponentModel.DataAnnotations;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.Account;

/// <summary>The signed-in user's own password change.</summary>
public sealed class ChangePasswordViewModel
{
    [Required(ErrorMessage = "Bitte geben Sie das aktuelle Passwort ein.")]
    [DataType(DataType.Password)]
    [Display(Name = "Aktuelles Passwort")]
    public string CurrentPassword { get; set; } = string.Empty;

    [Required(ErrorMessage = "Bitte geben Sie ein neues Passwort ein.")]
    [MinLength(8, ErrorMessage = "Das Passwort muss mindestens 8 Zeichen lang sein.")]
    [DataType(DataType.Password)]
    [Display(Name = "Neues Passwort")]
    public string NewPassword { get; set; } = string.Empty;
}
