<page>
  <grid id="grInspTypes" source="InspectionTypeCodeViolationGroup" key="gcKey">
    <column id="gcKey" bind="InspectionTypeCodeViolationGroupKey" type="int" />
    <column id="gcLicenseType" bind="InspectionType.LicenseType.LicenseType" />
    <column id="gcInspectionType" bind="InspectionType.Code" />
    <column id="gcEffDate" bind="EffectiveDate" type="date" />
    <column id="gcExpDate" bind="ExpirationDate" type="date" />
  </grid>
</page>
