<page>
  <grid id="grCVTypes" source="CodeViolationTypeCollection" key="gcCode">
    <column id="gcCode" bind="Code" />
    <column id="gcStandardsGroup" bind="StandardsGroup" />
    <column id="gcCodeSection" bind="CodeSection" />
    <column id="gcDescription" bind="Description" />
    <column id="gcBookYear" bind="BookYear" />
  </grid>
</page>
