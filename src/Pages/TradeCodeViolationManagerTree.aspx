<page>
  <tree id="trCodeViolationTree" />
  <container id="uccCodeViolation" />
</page>
