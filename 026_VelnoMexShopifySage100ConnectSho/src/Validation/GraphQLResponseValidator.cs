/*
 * Checks a GraphQL response after execution and turns failures into exceptions. EnsureSuccess
 * first calls IsSuccess, which treats responses whose data type implements IMutationContainerDto
 * as mutations and all others as queries. A mutation must have no top-level errors and no user
 * errors, while a query fails only on top-level errors; a failed check logs the built error text.
 * A failure is then classed as throttled, raising ShopifyThrottleException, or else raises
 * ShopifyApiException with the error text, query, variables and data payload.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.Core.Sdk.Helpers;
using VelnoMex.Shopify.Sage100Connect.Model.Sdk.Contracts.Shopify.Mutation;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Sdk.Exceptions;
using VelnoMex.Shopify.Sage100Connect.ShopifyClient.Serialization;
using GraphQL;
using Microsoft.Extensions.Logging;

namespace VelnoMex.Shopify.Sage100Connect.ShopifyClient.Validation;

/// <summary>
/// Validates GraphQL responses and raises structured exceptions when errors are encountered.
/// </summary>
public class GraphQLResponseValidator
{
    private readonly ILogger<GraphQLResponseValidator> _logger;

    /// <summary>
    /// Creates a new <see cref="GraphQLResponseValidator"/>.
    /// </summary>
    /// <param name="logger">The logger used to report validation failures.</param>
    public GraphQLResponseValidator(ILogger<GraphQLResponseValidator> logger)
    {
        _logger = logger;
    }


    /// <summary>
    /// Ensures that the response contains no GraphQL or GraphQL mutation errors.
    /// </summary>
    /// <typeparam name="T">The response data type.</typeparam>
    /// <param name="response">The GraphQL response to validate.</param>
    /// <param name="query">The executed GraphQL query or mutation used for diagnostics.</param>
    /// <param name="variables">The variables sent with the GraphQL operation.</param>
    /// <param name="userErrors">The user errors extracted from a mutation payload, if any.</param>
    /// <exception cref="ShopifyApiException">Thrown when the response contains validation errors.</exception>
    public void EnsureSuccess<T>(GraphQLResponse<T> response, string query, object? variables, string? userErrors = null)
    {
        // On failure IsSuccess has already logged the error text; it is built again below for the
        // exception.
        if (IsSuccess(response, variables))
        {
            return;
        }

        // Throttling is looked for only in top-level errors, so a mutation that fails on user
        // errors alone always ends in ShopifyApiException.
        if (IsThrottled(response))
        {
            throw new ShopifyThrottleException("Shopify rejected the request as THROTTLED (rate/cost limit).");
        }

        var errorMessage = GetErrorMessages(response, variables);
        throw new ShopifyApiException("Operation did not succeed!", query, errorMessage, userErrors, variables)
        {
            Payload = response.Data
        };
    }

    /// <summary>
    /// An error counts as throttled when its extensions code is THROTTLED or its message contains
    /// "Throttled", both compared ignoring case.
    /// </summary>
    private static bool IsThrottled<T>(GraphQLResponse<T> response)
    {
        var errors = response.Errors;
        if (errors.IsNullOrEmpty())
        {
            return false;
        }
       

        return errors.Any(error =>
            HasThrottledCode(error) ||
            error.Message?.Contains("Throttled", StringComparison.OrdinalIgnoreCase) == true);
    }
    
    private static bool HasThrottledCode(GraphQLError error)
    {
        // Errors with no extensions or no "code" key are not throttled; the code value is compared
        // as text.
        if (error.Extensions is null || !error.Extensions.TryGetValue("code", out var code))
        {
            return false;
        }

        return string.Equals(code?.ToString(), "THROTTLED", StringComparison.OrdinalIgnoreCase);
    }

    private bool IsSuccess<T>(GraphQLResponse<T> response, object? variables)
    {
        // The mutation path needs both a mutation result type and non-null data; with null data
        // only top-level errors decide.
        if (typeof(IMutationContainerDto).IsAssignableFrom(typeof(T)) && response.Data is not null)
        {
            return CheckMutationResponse(response, variables);
        }

        return CheckQueryResponse(response, variables);
    }

    private bool CheckMutationResponse<T>(GraphQLResponse<T> response, object? variables)
    {
        if (response.Data is not IMutationContainerDto container)
        {
            return CheckQueryResponse(response, variables);
        }

        // Both lists must be empty, so a single user error fails the mutation even when there are
        // no top-level errors.
        if (response.Errors.IsNullOrEmpty() && container.UserErrors.IsNullOrEmpty())
        {
            return true;
        }

        var errorMessage = GetErrorMessages(response, variables);
        _logger.LogError(errorMessage);
        return false;
    }

    private bool CheckQueryResponse<T>(GraphQLResponse<T> response, object? variables)
    {
        // Null and empty Errors both count as success.
        if (response.Errors.IsNullOrEmpty())
        {
            return true;
        }

        var errorMessage = GetErrorMessages(response, variables);
        _logger.LogError(errorMessage);
        return false;
    }

    /// <summary>
    /// Builds the text in a fixed order: user errors, then top-level errors, then variables. Each
    /// section starts with a blank line and a heading, and empty sections are left out. With no
    /// errors and null variables the result is an empty string.
    /// </summary>
    private string GetErrorMessages<T>(GraphQLResponse<T> response, object? variables)
    {
        var logBuilder = new StringBuilder();
        AppendUserErrors(response, logBuilder);
        AppendErrors(response, logBuilder);
        AppendVariables(variables, logBuilder);
        return logBuilder.ToString();
    }

    private void AppendUserErrors<T>(GraphQLResponse<T> response, StringBuilder logBuilder)
    {
        // Only mutation containers carry user errors; query data adds nothing here.
        if (response.Data is not IMutationContainerDto container)
        {
            return;
        }

        if (container.UserErrors.IsNullOrEmpty())
        {
            return;
        }

        logBuilder
            .AppendLine()
            .AppendLine("User Errors:");
        foreach (var userError in container.UserErrors)
        {
            logBuilder.AppendLine(userError.GetMessage());
        }
    }

    private void AppendErrors<T>(GraphQLResponse<T> response, StringBuilder logBuilder)
    {
        if (response.Errors.IsNullOrEmpty())
        {
            return;
        }

        logBuilder
            .AppendLine()
            .AppendLine("Errors:");

        foreach (var responseError in response.Errors)
        {
            var errorLocation = ResolveLocations(responseError.Locations);
            if (string.IsNullOrWhiteSpace(errorLocation))
            {
                logBuilder.AppendLine($"{responseError.Message}");
            }
            else
            {
                logBuilder.AppendLine($"Error: {responseError.Message}: {errorLocation}");
            }
        }
    }

    private void AppendVariables(object? variables, StringBuilder logBuilder)
    {
        if (variables is null)
        {
            return;
        }

        logBuilder
            .AppendLine()
            .AppendLine("Variables:");
        
        // With the shared options, null properties are dropped, names are camelCased and enums
        // appear as their descriptions.
        var json = JsonSerializer.Serialize(variables,JsonSerializationOptions.Options);
        logBuilder.AppendLine(json);
    }

    /// <summary>
    /// Returns null for a missing or empty array, which AppendErrors treats as having no location;
    /// several locations are joined with ", ".
    /// </summary>
    private string ResolveLocations(GraphQLLocation[] locations)
    {
        if (locations.IsNullOrEmpty())
        {
            return null;
        }

        var strings = locations.Select(l => $"line: {l.Line} col: {l.Column}").ToArray();
        return string.Join(", ", strings);
    }

}
