<page>
  <editbox id="ebCvGroupCode" bind="CodeViolationGroup.Code" />
  <editbox id="ebCvGroupDescription" bind="CodeViolationGroup.Description" />
</page>
