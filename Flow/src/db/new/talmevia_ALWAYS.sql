-- Stored logic, run on every install (UpdateEngine.RunAlways). CalcUtilityStatus is the SQL twin of UtilityStatusDAO.CalcStatus.
DROP FUNCTION IF EXISTS `CalcUtilityStatus`;
CREATE FUNCTION `CalcUtilityStatus`(pStatus VARCHAR(10), pLast DATETIME, pNext DATETIME)
RETURNS CHAR(1) CHARACTER SET ascii NOT DETERMINISTIC NO SQL
BEGIN
  IF pLast IS NULL OR pNext IS NULL THEN RETURN '?'; END IF;
  IF pStatus = 'R' OR pStatus = 'Y' OR TIMESTAMPDIFF(SECOND, pLast, pNext) < TIMESTAMPDIFF(SECOND, pNext, NOW()) THEN RETURN 'R'; END IF;
  RETURN 'G';
END;
