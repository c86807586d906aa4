/*
 * Defines the bulk-update menu for POA&M rows and writes its chosen values onto a PoamUpdateItem.
 * Build returns a fresh list of five titled groups holding 28 fields, each keyed by nameof a
 * PoamUpdateItem property. Combo fields take their choices from the caller's lists: sources for
 * identification source, statuses for POA&M status, and riskValues for the six risk combos. The UI
 * then edits each field's text and Apply flag, and Apply walks those fields and copies the enabled
 * ones onto an item through a switch on the key. Every key Build produces has a matching case in
 * Apply, so a new field needs both a Build entry and a case.
 */
using System.Collections;
using System.Collections.ObjectModel;

using VelriLio.Maui.EmassKit.Models;

namespace VelriLio.Maui.EmassKit.ViewModels;

/// <summary>
/// A titled group of bulk-update fields.
/// </summary>
public sealed class PoamBulkGroup(string title, IEnumerable<PoamBulkField> fields)
{
	/// <summary>
	/// Title is fixed at construction; only the Fields collection can change afterward.
	/// </summary>
	public string Title { get; } = title;
	/// <summary>
	/// The constructor copies the passed fields into a new ObservableCollection, so later changes
	/// to the source sequence are not seen here, while additions or removals on Fields raise change
	/// notifications for bound views.
	/// </summary>
	public ObservableCollection<PoamBulkField> Fields { get; } = new(fields);
}

/// <summary>
/// The catalog of fields the bulk-update menu offers.
/// </summary>
public static class PoamBulkFieldSet
{
	/// <summary>Builds the grouped menu. Combo fields take their value lists from the caller.</summary>
	public static List<PoamBulkGroup> Build(
		IReadOnlyList<string> statuses, IReadOnlyList<string> sources, IReadOnlyList<string> riskValues) =>
	[
		new("Identification", [
			new PoamBulkField(nameof(PoamUpdateItem.SecurityChecks), "Security Checks", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.ControlsAps), "Controls / APs", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.IdentificationSource), "Identification Source", PoamBulkFieldKind.Combo, sources),
			new PoamBulkField(nameof(PoamUpdateItem.IdentificationSourceDetails), "Identification Source Details", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.OfficeOrg), "Office / Org", PoamBulkFieldKind.Text)]),
		new("Status & Dates", [
			new PoamBulkField(nameof(PoamUpdateItem.PoamStatus), "POA&M Status", PoamBulkFieldKind.Combo, statuses),
			new PoamBulkField(nameof(PoamUpdateItem.ScheduledCompletionDate), "POA&M Scheduled Completion Date", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.CompletionDate), "POA&M Completion Date", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.RiskAcceptExpirationDate), "Risk Accepted Expiration Date", PoamBulkFieldKind.Text)]),
		new("Risk", [
			new PoamBulkField(nameof(PoamUpdateItem.RawSeverity), "Raw Severity", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.Severity), "Severity", PoamBulkFieldKind.Combo, riskValues),
			new PoamBulkField(nameof(PoamUpdateItem.RelevanceOfThreat), "Relevance of Threat", PoamBulkFieldKind.Combo, riskValues),
			new PoamBulkField(nameof(PoamUpdateItem.Likelihood), "Likelihood", PoamBulkFieldKind.Combo, riskValues),
			new PoamBulkField(nameof(PoamUpdateItem.Impact), "Impact", PoamBulkFieldKind.Combo, riskValues),
			new PoamBulkField(nameof(PoamUpdateItem.ResidualRiskLevel), "Residual Risk Level", PoamBulkFieldKind.Combo, riskValues),
			new PoamBulkField(nameof(PoamUpdateItem.ResultingResidualRisk), "Resulting Residual Risk", PoamBulkFieldKind.Combo, riskValues)]),
		new("Narrative", [
			new PoamBulkField(nameof(PoamUpdateItem.Summary), "Summary", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.ControlVulnerabilityDescription), "Vulnerability Description", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.DateIdentified), "Date Identified", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.ActualCost), "Actual Cost", PoamBulkFieldKind.Text),
			new PoamBulkField(nameof(PoamUpdateItem.ThreatDescription), "Threat Description", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.ImpactDescription), "Impact Description", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.PredisposingConditions), "Predisposing Conditions", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.Recommendations), "Recommendations", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.Mitigations), "Mitigations", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.Comments), "Comments", PoamBulkFieldKind.Multiline)]),
		new("Scope & Resources", [
			new PoamBulkField(nameof(PoamUpdateItem.DevicesAffected), "Devices Affected", PoamBulkFieldKind.Multiline),
			new PoamBulkField(nameof(PoamUpdateItem.ResourcesRequired), "Resources", PoamBulkFieldKind.Text)]),
	];

	/// <summary>Applies a menu's enabled fields to one row's source.</summary>
	public static void Apply(PoamUpdateItem item, IEnumerable<PoamBulkField> fields)
	{
		// Both checks run before any assignment, so a null item or field sequence fails without
		// touching anything.
		ArgumentNullException.ThrowIfNull(item);
		ArgumentNullException.ThrowIfNull(fields);

		// Fields are applied in sequence order, so if two enabled fields share a key, the item
		// keeps the later one's value.
		foreach (var field in fields)
		{
			// A field left unticked leaves its property as it was, whatever text the field holds.
			if (!field.Apply) continue;
			// Empty text is stored as null, so applying a blank field clears the property rather
			// than writing an empty string; whitespace is kept as typed, e.g. a value of two
			// spaces has Length 2 and is assigned unchanged.
			var value = field.TextValue.Length == 0 ? null : field.TextValue;
			
			// Keys are compared by nameof, so renaming a property on PoamUpdateItem keeps the menu
			// and this switch in step. A key with no matching case is skipped without any error.
			switch (field.Key)
			{
				// Each case replaces the whole property value; nothing is merged with the item's
				// existing text.
				case nameof(PoamUpdateItem.SecurityChecks): item.SecurityChecks = value; break;
				case nameof(PoamUpdateItem.ControlsAps): item.ControlsAps = value; break;
				case nameof(PoamUpdateItem.IdentificationSource): item.IdentificationSource = value; break;
				case nameof(PoamUpdateItem.IdentificationSourceDetails): item.IdentificationSourceDetails = value; break;
				case nameof(PoamUpdateItem.OfficeOrg): item.OfficeOrg = value; break;
				// Combo fields are stored the same way as text fields: the chosen string, or null
				// when empty, with no check here that it is one of the offered values.
				case nameof(PoamUpdateItem.PoamStatus): item.PoamStatus = value; break;
				case nameof(PoamUpdateItem.ScheduledCompletionDate): item.ScheduledCompletionDate = value; break;
				case nameof(PoamUpdateItem.CompletionDate): item.CompletionDate = value; break;
				case nameof(PoamUpdateItem.RiskAcceptExpirationDate): item.RiskAcceptExpirationDate = value; break;
				case nameof(PoamUpdateItem.RawSeverity): item.RawSeverity = value; break;
				case nameof(PoamUpdateItem.Severity): item.Severity = value; break;
				case nameof(PoamUpdateItem.RelevanceOfThreat): item.RelevanceOfThreat = value; break;
				case nameof(PoamUpdateItem.Likelihood): item.Likelihood = value; break;
				case nameof(PoamUpdateItem.Impact): item.Impact = value; break;
				case nameof(PoamUpdateItem.ResidualRiskLevel): item.ResidualRiskLevel = value; break;
				case nameof(PoamUpdateItem.ResultingResidualRisk): item.ResultingResidualRisk = value; break;
				case nameof(PoamUpdateItem.Summary): item.Summary = value; break;
				case nameof(PoamUpdateItem.ControlVulnerabilityDescription): item.ControlVulnerabilityDescription = value; break;
				case nameof(PoamUpdateItem.DateIdentified): item.DateIdentified = value; break;
				case nameof(PoamUpdateItem.ActualCost): item.ActualCost = value; break;
				case nameof(PoamUpdateItem.ThreatDescription): item.ThreatDescription = value; break;
				case nameof(PoamUpdateItem.ImpactDescription): item.ImpactDescription = value; break;
				case nameof(PoamUpdateItem.PredisposingConditions): item.PredisposingConditions = value; break;
				case nameof(PoamUpdateItem.Recommendations): item.Recommendations = value; break;
				case nameof(PoamUpdateItem.Mitigations): item.Mitigations = value; break;
				case nameof(PoamUpdateItem.Comments): item.Comments = value; break;
				case nameof(PoamUpdateItem.DevicesAffected): item.DevicesAffected = value; break;
				case nameof(PoamUpdateItem.ResourcesRequired): item.ResourcesRequired = value; break;
			}
		}
	}
}
