/*
 * Filters facts by the explicit member their context gives for one dimension. The constructor
 * reads the dimension from a fixed QName or an evaluated QName expression, and turns each member
 * element into a MemberModel. EvaluateFilter then tests each fact against those models by one of
 * three routes. The first goes through a linkrole/arcrole network when an axis is given. The
 * second uses the values of a bound variable, and the third a fixed or computed QName, with
 * dimension defaults standing in for facts that lack the member. Complement inverts each test, and
 * facts marked to ignore are removed from the result at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using XBRLConverter.Assertion.Expression;
using XBRLConverter.Assertion.Instance;
using XBRLConverter.Assertion.Linkbase;
using XBRLConverter.Assertion.Taxonomy;
using XBRLConverter.Assertion.Utilities;

namespace XBRLConverter.Assertion.Formula.Filters
{
	public class ExplicitDimensionFilter : DimensionsCoverFilter
	{
		/// <summary>
		/// Filled on the first read while Cover is set and then reused, so a later change to
		/// Dimension does not reach it.
		/// </summary>
		private List<string> aspectIncludeDimension;

		public string Dimension { get; set; }

		public override List<string> AspectIncludeDimension
		{
			get
			{
				if (Cover)
				{
					return aspectIncludeDimension ?? (aspectIncludeDimension = new List<string> { Dimension });
				}
				return null;
			}
		}

		public List<MemberModel> MembersModel { get; private set; } = new List<MemberModel>();

		public ExplicitDimensionFilter(XBRLConverter.Assertion.Linkbase.Resource resource, XBRLConverter.Assertion.Taxonomy.DTS dts) : base(resource, dts)
		{
			// All whitespace is stripped from the fixed dimension QName, so a QName split across
			// lines is joined back together.
			XElement dimension = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qname")).FirstOrDefault();
			if (dimension != null)
			{
				Dimension = Regex.Replace(dimension.Value, @"\s+", "");
			}
			// This is read after the fixed QName, so when both are present the evaluated
			// expression wins; it is evaluated here with no variable set.
			XElement dimensionExpression = resource.ResourceXElement.Descendants().Where(d => d.Parent.Name.LocalName.Equals("dimension") && d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();
			if (dimensionExpression != null)
			{
				string qname = Regex.Replace(dimensionExpression.Value.Trim(), @"\s+", " ");
				Dimension = this.EvaluateExpression<string>(qname);
			}
			// Each member element, at any depth, becomes one MemberModel. Child values that are
			// absent leave their property null, and those nulls choose the evaluation route later.
			foreach (XElement memberElement in resource.ResourceXElement.Descendants().Where(d => d.Name.LocalName.Equals("member")).ToList())
			{
				MemberModel memberModel = new MemberModel();
				XElement member = memberElement.Elements().Where(d => d.Name.LocalName.Equals("variable")).FirstOrDefault();

				if (member != null)
				{
					memberModel.Variable = member.Value;
				}
				XElement qnameExpression = memberElement.Elements().Where(d => d.Name.LocalName.Equals("qnameExpression")).FirstOrDefault();

				if (qnameExpression != null)
				{
					string qname = Regex.Replace(qnameExpression.Value.Trim(), @"\s+", " "); 
					memberModel.QnameExpression = qname;
				}

				XElement qnamemember = memberElement.Elements().Where(d => d.Name.LocalName.Equals("qname")).FirstOrDefault();

				if (qnamemember != null)
				{
					memberModel.QName = qnamemember.Value;
				}

				XElement linkrole = memberElement.Elements().Where(d => d.Name.LocalName.Equals("linkrole")).FirstOrDefault();

				if (linkrole != null)
				{
					memberModel.Linkrole = linkrole.Value;
				}

				XElement arcrole = memberElement.Elements().Where(d => d.Name.LocalName.Equals("arcrole")).FirstOrDefault();

				if (arcrole != null)
				{
					memberModel.Arcrole = arcrole.Value;
				}

				XElement axis = memberElement.Elements().Where(d => d.Name.LocalName.Equals("axis")).FirstOrDefault();

				if (axis != null)
				{
					memberModel.Axis = axis.Value;
				}
				else
				{
					// With no axis child, the axis falls back to the trimmed text of a dimension
					// element under the same parent.
					axis = memberElement.Parent.Elements().Where(d => d.Name.LocalName.Equals("dimension")).FirstOrDefault();

					if (axis != null)
					{
						memberModel.Axis = axis.Value.Trim();
					}
				}

				MembersModel.Add(memberModel);
			}
		}

		public override List<FactItem> EvaluateFilter(VariableSet variableSet, List<FactItem> itemsToFilter, DTS dts)
		{
			// Set first because HasExplicitDimension and GetDimensionValue read Dts.
			Dts = dts;
			List<FactItem> itemsToIgnore = new List<FactItem>();
			List<FactItem> factItemsToInclude = new List<FactItem>();

			GetVariableName(Label, variableSet);

			// With members, each member is checked in turn and the facts kept for any of them
			// are gathered.
			if (MembersModel.Count > 0)
			{
				foreach (MemberModel memberModel in MembersModel)
				{
					// Network route, taken only when linkrole, arcrole and axis are all present;
					// the member concept must have a locator in that network.
					if (memberModel.Linkrole != null && memberModel.Arcrole != null && memberModel.Axis != null)
					{
						// When no network matches, the empty set makes GetLocator return null, so
						// this member adds no facts.
						HashSet<Arc> networkRelationship = GetNetworkRelationship(dts, memberModel) ?? new HashSet<Arc>();

						foreach (FactItem item in itemsToFilter)
						{
							Context context = item.ContextRef;
							List<XElement> contextExplicitMembers = context.ExplicitMembers;

							foreach (XElement explicitMember in contextExplicitMembers)
							{
								string contextMemberDimension = (string)explicitMember.Attribute("dimension") ?? "";

								if (memberModel.QnameExpression != null)
								{
									// Re-evaluated for each explicit member against the whole
									// variable set.
									memberModel.QName = this.EvaluateExpression<string>(memberModel.QnameExpression, variableSet);
								}
								if (memberModel.Variable != null)
								{
									foreach (FactItem factItem in variableSet.variableItems[memberModel.Variable])
									{
										// Each fact bound to the variable supplies a candidate
										// member, its value for Dimension, explicit or default.
										// For example, a bound fact whose context has member ex:A
										// on Dimension gives QName ex:A, whose prefix is then
										// resolved to find the concept.
										memberModel.QName = GetDimensionValue(factItem, Dimension);
										if (memberModel.QName != null)
										{
											string memberModelSchema = memberModel.QName.GetPrefix();
											// The prefix is looked up in the link document's
											// namespaces first and in the DTS's only if that gives
											// nothing.
											string ns = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(memberModelSchema);
											if (string.IsNullOrEmpty(ns))
											{
												ns = dts.NamsepaceManager.LookupNamespace(memberModelSchema);
											}
											var modelMemberConcept = dts.GetConceptByName(ns, memberModel.QName.GetLocalName());
											var modelMemberLocator = GetLocator(modelMemberConcept.Id, networkRelationship);
											if (modelMemberLocator != null)
											{
												// With Complement the fact is kept when the
												// dimension differs or the axis test fails;
												// otherwise both must hold. The break only leaves
												// the candidate loop, so one fact can be added more
												// than once; Distinct drops the repeats.
												if (Complement ? !contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) || !IsAxisSatisfied(memberModel, modelMemberLocator, modelMemberConcept, item, explicitMember.Value) : contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) && IsAxisSatisfied(memberModel, modelMemberLocator, modelMemberConcept, item, explicitMember.Value))
												{
													factItemsToInclude.Add(item);
													break;
												}
											}
										}
									}
								}
								else
								{
									string memberModelSchema = memberModel.QName.GetPrefix();
									string ns = variableSet.ParentLink.ParentDocument.NamespaceManager.LookupNamespace(memberModelSchema);
									if (string.IsNullOrEmpty(ns))
									{
										ns = dts.NamsepaceManager.LookupNamespace(memberModelSchema);
									}
									Concept modelMemberConcept = dts.GetConceptByName(ns, memberModel.QName.GetLocalName());
									Locator modelMemberLocator = GetLocator(modelMemberConcept.Id, networkRelationship);
									if (modelMemberLocator != null)
									{
										if (Complement ? !contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) || !IsAxisSatisfied(memberModel, modelMemberLocator, modelMemberConcept, item, explicitMember.Value) : contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) && IsAxisSatisfied(memberModel, modelMemberLocator, modelMemberConcept, item, explicitMember.Value))
										{
											factItemsToInclude.Add(item);
											break;
										}
									}
								}
							}
						}
						continue;
					}
					else if (memberModel.Variable != null)
					{
						// Variable route: each value of the bound variable is tried as the member
						// against every fact.
						foreach (FactItem factItem in variableSet.variableItems[memberModel.Variable])
						{
							memberModel.QName = GetDimensionValue(factItem, Dimension);
							foreach (FactItem item in itemsToFilter)
							{
								Context context = item.ContextRef;
								List<XElement> contextExplicitMembers = context.ExplicitMembers;

								// Starting from Complement means a fact with no matching dimension
								// and member is kept only under Complement. For example, with
								// Complement on, a fact with ex:B on Dimension against variable
								// value ex:A stays kept; with ex:A it is marked to ignore.
								bool result = Complement;

								foreach (XElement explicitMember in contextExplicitMembers)
								{
									string contextMemberDimension = (string)explicitMember.Attribute("dimension") ?? "";

									if (Complement && contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName())
										&& memberModel.QName.GetLocalName().Equals(explicitMember.Value.GetLocalName()))
									{
										result = false;
										// Ignored items are removed at the end.
										itemsToIgnore.Add(item);
										break;
									}
									else if (!Complement && contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName())
										&& memberModel.QName.GetLocalName().Equals(explicitMember.Value.GetLocalName()))
									{
										result = true;
										break;
									}
								}
								if (result)
								{
									factItemsToInclude.Add(item);
								}
							}
						}
						continue;
					}
					else if (memberModel.QnameExpression != null)
					{
						// Fixed-QName route: an expression, when present, replaces QName before
						// the facts are checked.
						memberModel.QName = this.EvaluateExpression<string>(memberModel.QnameExpression, variableSet);
					}

					foreach (FactItem item in itemsToFilter)
					{
						Context context = item.ContextRef;
						List<XElement> contextExplicitMembers = context.ExplicitMembers;

						// A fact is treated as relying on the default when none of its explicit
						// members is on the axis and none has the member's local name.
						if (contextExplicitMembers.FirstOrDefault(em => em.Attribute("dimension").Value.GetLocalName() == memberModel.Axis?.GetLocalName()) == null && contextExplicitMembers.FirstOrDefault(em => em.Value.GetLocalName() == memberModel.QName.GetLocalName()) == null)
						{
							string dimensionDefaultValue = "";
							// The default counts only when the DTS gives one for this concept and
							// dimension and it is applied as a member of Dimension; otherwise the
							// comparison is made against an empty value.
							string defValue = dts.GetDimensionValueDefault(item.Concept, Dimension);
							if (!string.IsNullOrEmpty(defValue) && dts.DtsDimension.IsMemberAppliedForDim(Dimension, defValue))
							{
								dimensionDefaultValue = defValue;
							}

							// The member's local name is compared with the default value as the
							// DTS returns it; Complement keeps the facts where they differ.
							if (Complement ? !memberModel.QName.GetLocalName().Equals(dimensionDefaultValue) : memberModel.QName.GetLocalName().Equals(dimensionDefaultValue))
							{
								factItemsToInclude.Add(item);
								continue;
							}
							continue;
						}

						bool result = Complement;

						foreach (XElement explicitMember in contextExplicitMembers)
						{
							string contextMemberDimension = (string)explicitMember.Attribute("dimension") ?? "";

							// As in the earlier branches, dimension and member are compared by
							// local name, so the prefixes may differ.
							if (Complement && contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) && memberModel.QName.GetLocalName().Equals(explicitMember.Value.GetLocalName()))
							{
								result = false;
								itemsToIgnore.Add(item);
								break;
							}
							else if (!Complement && contextMemberDimension.GetLocalName().Equals(Dimension.GetLocalName()) && memberModel.QName.GetLocalName().Equals(explicitMember.Value.GetLocalName()))
							{
								result = true;
								break;
							}
						}
						if (result)
						{
							factItemsToInclude.Add(item);
						}
					}
				}
			}
			else
			{
				// With no members, the filter only asks whether a fact has the dimension, either
				// explicitly or through a default.
				foreach (FactItem item in itemsToFilter)
				{
					Context context = item.ContextRef;
					if (!Complement && HasExplicitDimension(item, context))
					{
						factItemsToInclude.Add(item);
						continue;
					}

					if (Complement && !HasExplicitDimension(item, context))
					{
						factItemsToInclude.Add(item);
						continue;
					}
				}
			}

			// Ignored facts are removed even if another member included them, and repeats added by
			// several members or candidates collapse to one.
			return factItemsToInclude.Except(itemsToIgnore).Distinct().ToList();
		}

		/// <summary>
		/// Returns the first network whose key matches the linkrole in its second item and the
		/// arcrole in its fourth; the other key items are not checked. Returns null when none
		/// matches.
		/// </summary>
		private static HashSet<Arc> GetNetworkRelationship(DTS dts, MemberModel memberModel)
		{
			foreach (Tuple<string, string, string, string> networkKey in dts.NetworkRelationships.Keys)
			{
				if (networkKey.Item2.Equals(memberModel.Linkrole) && networkKey.Item4.Equals(memberModel.Arcrole))
				{
					return dts.NetworkRelationships[networkKey];
				}
			}

			return null;
		}

		/// <summary>
		/// A default for the concept also counts as having the dimension, so under Complement a
		/// defaulted fact is dropped.
		/// </summary>
		private bool HasExplicitDimension(FactItem item, Context context)
		{
			foreach (XElement explicitMember in context.ExplicitMembers)
			{
				if (((string)explicitMember.Attribute("dimension") ?? "").GetLocalName().Equals(Dimension.GetLocalName()))
				{
					return true;
				}
			}

			if (!string.IsNullOrEmpty(Dts.GetDimensionValueDefault(item.Concept, Dimension)))
			{
				return true;
			}

			return false;
		}

		/// <summary>
		/// Returns the text of the matching explicit member, compared by local name, or else the
		/// DTS default, which may be empty.
		/// </summary>
		private string GetDimensionValue(FactItem item, string dimension)
		{
			foreach (XElement explicitMember in item.ContextRef.ExplicitMembers)
			{
				if (((string)explicitMember.Attribute("dimension") ?? "").GetLocalName().Equals(dimension.GetLocalName()))
				{
					return explicitMember.Value;
				}
			}

			return Dts.GetDimensionValueDefault(item.Concept, dimension);
		}

		/// <summary>
		/// Returns the first arc end whose target id equals id, checking the from locator before
		/// the to locator; returns null when no arc matches.
		/// </summary>
		public Locator GetLocator(string id, HashSet<Arc> networkRelationship)
		{
			foreach (Arc arc in networkRelationship)
			{
				if (arc.FromLocator.HrefResourceId.Equals(id))
				{
					return arc.FromLocator;
				}

				if (arc.ToLocator.HrefResourceId.Equals(id))
				{
					return arc.ToLocator;
				}
			}

			return null;
		}
		public override string ToString()
		{
			return Id;
		}
	}
}
