/*
 * Validates an ImageFile: the file name must end in a non-blank name segment, and the mime type
 * must be non-empty.
 */
using System.IO;
using FluentValidation;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.DataTransfer.Models;

namespace VelnoMex.Shopify.Sage100Connect.Model.ObjectCreation.Validation;

public class ImageFileValidator : AbstractValidator<ImageFile>
{
    public ImageFileValidator()
    {
        RuleFor(x => x.FileName).Must(CheckFileName).WithMessage("No file name present!");
        RuleFor(x => x.MimeType).NotEmpty().WithMessage("No mime type present!");
    }

    /// <summary>
    /// Path.GetFileName keeps the text after the last directory separator. "img/a.png" passes,
    /// while "img/" or a null path yields nothing and fails.
    /// </summary>
    private bool CheckFileName(string filePath)
    {
        return !string.IsNullOrWhiteSpace(Path.GetFileName(filePath));
    }
}
