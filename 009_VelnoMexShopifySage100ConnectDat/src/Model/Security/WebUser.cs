/*
 * Holds one web user row as an immutable value: the class is sealed and every property is
 * init-only, so values are fixed once the object is created.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace VelnoMex.Shopify.Sage100Connect.Data.Context.Sdk.Model.Security
{
    [Table("SC_Config_WebUsers")]
    public sealed class WebUser
    {
        public Guid WebUserUId { get; init; }
        public string UserName { get; init; } = string.Empty;
        public WebUserLoginType LoginType { get; init; }
        public WebUserRole Role { get; init; }
        /// <summary>
        /// Unlike UserName, this has no initializer, so it stays null unless set.
        /// </summary>
        public string PasswordHash { get; init; }
        public string DisplayName { get; init; }
        public bool IsEnabled { get; init; }
        public int FailedLoginCount { get; init; }
        public DateTime? LockedUntil { get; init; }
        public DateTime? LastLoginAt { get; init; }
        public DateTime CreatedAt { get; init; }
        public DateTime? ModifiedAt { get; init; }
    }
}
