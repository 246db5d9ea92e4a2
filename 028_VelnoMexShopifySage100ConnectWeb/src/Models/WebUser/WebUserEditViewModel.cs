/*
 * Carries the web-user form between view and controller; a null WebUserUId marks a new account,
 * and the attributes drive validation and the German labels.
 */
using System.ComponentModel.DataAnnotations;
using VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security;

namespace VelnoMex.Shopify.Sage100Connect.Web.Models.WebUser;

public sealed class WebUserEditViewModel
{
    /// <summary>
    /// Null while creating and set when editing an existing account, which is what flips IsCreate.
    /// </summary>
    public Guid? WebUserUId { get; set; }

    [Required(ErrorMessage = "Bitte geben Sie einen Benutzernamen ein.")]
    [Display(Name = "Benutzername")]
    public string UserName { get; set; } = string.Empty;

    [Display(Name = "Anzeigename")]
    public string? DisplayName { get; set; }

    /// <summary>
    /// Optional here, and MinLength treats null as valid, so only a supplied password is
    /// length-checked.
    /// </summary>
    [DataType(DataType.Password)]
    [MinLength(8, ErrorMessage = "Das Passwort muss mindestens 8 Zeichen lang sein.")]
    [Display(Name = "Passwort")]
    public string? Password { get; set; }

    [Display(Name = "Anmeldeart")]
    public WebUserLoginType LoginType { get; set; } = WebUserLoginType.Local;

    [Display(Name = "Rolle")]
    public WebUserRole Role { get; set; } = WebUserRole.Admin;

    [Display(Name = "Aktiv")]
    public bool IsEnabled { get; set; } = true;

    public bool IsCreate => WebUserUId is null;

    public string? ErrorMessage { get; set; }
}
