<page />
