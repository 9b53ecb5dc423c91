<page>
  <grid id="grReviewTypes" source="ReviewTypeCodeViolationGroup" key="gcKey">
    <column id="gcKey" bind="ReviewTypeCodeViolationGroupKey" type="int" />
    <column id="gcLicenseType" bind="ReviewType.LicenseType.LicenseType" />
    <column id="gcReviewType" bind="ReviewType.Code" />
    <column id="gcEffDate" bind="EffectiveDate" type="date" />
    <column id="gcExpDate" bind="ExpirationDate" type="date" />
  </grid>
</page>
