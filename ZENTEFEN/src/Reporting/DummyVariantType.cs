/*
 * Empty serializable EObject subclass, used as the settings variant type in
 * ReportingApiProjectData.
 */
using System;
using ZENTEFEN.PDM;

namespace ZENTEFEN.Reporting;

[Serializable]
public class DummyVariantType : EObject
{
}
