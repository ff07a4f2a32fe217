-- Flow (Talmevia) new database: every table the code uses, then the starting rows. Run by UpdateEngine.RunNew after CREATE DATABASE.
CREATE TABLE `smc_versions` (
  `ID` INT(10) UNSIGNED NOT NULL AUTO_INCREMENT, `version` VARCHAR(55) NULL, `updated` DATETIME NULL,
  `status` TEXT NULL,
  PRIMARY KEY (`ID`), KEY `ix_version` (`version`));
CREATE TABLE `smc_preferences` (
  `ID` INT NOT NULL AUTO_INCREMENT, `GroupName` VARCHAR(50) NOT NULL, `KeyName` VARCHAR(100) NOT NULL, `KeyValue` TEXT NOT NULL,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_group_key` (`GroupName`,`KeyName`));
CREATE TABLE `sr_audit` (
  `ID` INT NOT NULL AUTO_INCREMENT, `aud_date` DATETIME NOT NULL, `aud_class` VARCHAR(50) NULL, `aud_type` VARCHAR(20) NULL,
  `aud_event` TEXT NULL, `aud_user` INT NULL, `aud_relatedRecord` INT UNSIGNED NULL,
  PRIMARY KEY (`ID`), KEY `ix_aud_date` (`aud_date`), KEY `ix_aud_user` (`aud_user`));
CREATE TABLE `sr_errors` (
  `ID` INT NOT NULL AUTO_INCREMENT, `err_date` DATETIME NULL, `err_source` VARCHAR(255) NULL, `err_msg` TEXT NULL,
  `err_e` TEXT NULL, `err_localmsg` TEXT NULL, PRIMARY KEY (`ID`), KEY `ix_err_date` (`err_date`));
CREATE TABLE `sr_users_hub` (`ID` INT NOT NULL AUTO_INCREMENT, `hub_name` VARCHAR(100) NOT NULL, PRIMARY KEY (`ID`));
CREATE TABLE `sr_users_groups` (
  `ID` INT NOT NULL AUTO_INCREMENT, `grp_groupname` VARCHAR(50) NOT NULL, `grp_enabled` TINYINT(1) NOT NULL DEFAULT 1,
  `grp_description` VARCHAR(255) NOT NULL, `display_order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_grp_groupname` (`grp_groupname`));
CREATE TABLE `sr_security_tokens` (
  `ID` INT NOT NULL AUTO_INCREMENT, `tok_name` VARCHAR(20) NOT NULL, `tok_description` VARCHAR(255) NOT NULL, `display_order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_tok_name` (`tok_name`));
CREATE TABLE `sr_users_security_tokens` (
  `ID` INT NOT NULL AUTO_INCREMENT, `tok_name` VARCHAR(20) NOT NULL, `tok_group` VARCHAR(50) NOT NULL, `tok_enabled` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_group_token` (`tok_group`,`tok_name`));
CREATE TABLE `ldap_user_dn` (
  `ID` INT UNSIGNED NOT NULL AUTO_INCREMENT, `name` VARCHAR(255) NOT NULL, `path` VARCHAR(1024) NOT NULL, PRIMARY KEY (`ID`));
CREATE TABLE `sr_users` (
  `ID` INT NOT NULL AUTO_INCREMENT, `usr_username` VARCHAR(100) NOT NULL, `usr_password` VARCHAR(255) NULL,
  `usr_firstname` VARCHAR(100) NOT NULL DEFAULT '', `usr_lastname` VARCHAR(100) NOT NULL DEFAULT '', `usr_email` VARCHAR(255) NULL,
  `usr_groupname` VARCHAR(50) NOT NULL, `usr_added` DATETIME NOT NULL DEFAULT CURRENT_TIMESTAMP, `usr_lastupdate` DATETIME NULL,
  `usr_enabled` TINYINT(1) NOT NULL DEFAULT 1, `usr_deleted` TINYINT(1) NOT NULL DEFAULT 0, `usr_del_date` DATETIME NULL,
  `usr_hub` INT NULL, `usr_loginType` VARCHAR(20) NULL, `usr_ldapUserDnID` INT UNSIGNED NULL, `usr_timezoneID` VARCHAR(100) NULL,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_usr_username` (`usr_username`), KEY `ix_usr_hub` (`usr_hub`),
  KEY `ix_usr_groupname` (`usr_groupname`), KEY `ix_usr_email` (`usr_email`));
CREATE TABLE `utility_status` (
  `ID` INT NOT NULL AUTO_INCREMENT, `UtilityName` VARCHAR(100) NOT NULL, `Module` VARCHAR(100) NULL, `Version` VARCHAR(50) NULL,
  `Status` CHAR(1) NOT NULL DEFAULT 'G', `StatusTime` DATETIME NOT NULL, `NextRunTime` DATETIME NULL, `StatusDetail` TEXT NULL,
  `SystemName` VARCHAR(100) NULL, `SystemIP` VARCHAR(50) NULL, PRIMARY KEY (`ID`));
CREATE TABLE `sr_controlpanel` (`ID` INT NOT NULL AUTO_INCREMENT, `cp_linkname` VARCHAR(100) NOT NULL, `cp_icon` VARCHAR(100) NULL, PRIMARY KEY (`ID`));
CREATE TABLE `sr_controlpanel_alerts` (
  `ID` INT NOT NULL AUTO_INCREMENT, `alr_linkName` VARCHAR(255) NULL, `alr_linkTo` VARCHAR(255) NULL, `alr_lookupGroup` VARCHAR(50) NULL,
  `alr_alertDate` DATETIME NULL, `alr_enabled` TINYINT(1) NOT NULL DEFAULT 1, PRIMARY KEY (`ID`));

CREATE TABLE `channel` (
  `id` INT NOT NULL AUTO_INCREMENT, `name` VARCHAR(100) NOT NULL, `ip` VARCHAR(100) NOT NULL DEFAULT '', `port` INT NOT NULL DEFAULT 65101,
  `lower3rdSegmentDelay` INT NOT NULL DEFAULT 0, `online` TINYINT(1) NOT NULL DEFAULT 0, `deleted` TINYINT(1) NOT NULL DEFAULT 0,
  `hubID` INT NULL, `collision` TINYINT(1) NOT NULL DEFAULT 0, `graphicsNeedUpdating` TINYINT(1) NOT NULL DEFAULT 0,
  `timeAdjust` TIME NULL, `location` VARCHAR(100) NULL,
  PRIMARY KEY (`id`), UNIQUE KEY `ux_channel_name` (`name`), KEY `ix_channel_hub` (`hubID`));
CREATE TABLE `switcher` (`ID` INT NOT NULL AUTO_INCREMENT, `channelID` INT NOT NULL, PRIMARY KEY (`ID`), KEY `ix_switcher_channel` (`channelID`));
CREATE TABLE `client` (
  `ID` INT NOT NULL AUTO_INCREMENT, `name` VARCHAR(255) NOT NULL, `code` VARCHAR(50) NULL,
  `active` TINYINT(1) NOT NULL DEFAULT 1,  -- column name not seen in the code (ClientDAO missing)
  PRIMARY KEY (`ID`));
CREATE TABLE `program_ratings` (`code` VARCHAR(20) NOT NULL, `disclaimer` VARCHAR(255) NULL, PRIMARY KEY (`code`));

CREATE TABLE `program` (
  `id` INT NOT NULL AUTO_INCREMENT, `name` VARCHAR(255) NOT NULL,
  `shortName` VARCHAR(100) NULL, `line1` VARCHAR(255) NULL, `line2` VARCHAR(255) NULL, `hashtag` VARCHAR(100) NULL,
  `duration` INT NULL, `rating` VARCHAR(20) NULL,  -- these six: named after the Program object (ProgramDAO missing)
  PRIMARY KEY (`id`));
CREATE TABLE `bug` (
  `ID` INT NOT NULL AUTO_INCREMENT, `channelID` INT NULL, `scene` VARCHAR(255) NOT NULL, `tagCount` INT NOT NULL DEFAULT 0,
  `nextTags` TINYINT(1) NOT NULL DEFAULT 0, `hasCountdown` TINYINT(1) NOT NULL DEFAULT 0, `gearsTimestamp` DATETIME NULL,
  `thumbnail` MEDIUMBLOB NULL, `available` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`), KEY `ix_bug_channel` (`channelID`));
CREATE TABLE `bumper` (
  `ID` INT NOT NULL AUTO_INCREMENT, `channelID` INT NULL, `scene` VARCHAR(255) NOT NULL, `tagCount` INT NOT NULL DEFAULT 0,
  `nextTags` TINYINT(1) NOT NULL DEFAULT 0, `gearsTimestamp` DATETIME NULL, `thumbnail` MEDIUMBLOB NULL, `available` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`), KEY `ix_bumper_channel` (`channelID`));
CREATE TABLE `next` (
  `ID` INT NOT NULL AUTO_INCREMENT, `channelID` INT NULL, `scene` VARCHAR(255) NOT NULL, `tagCount` INT NOT NULL DEFAULT 0,
  `nextTags` TINYINT(1) NOT NULL DEFAULT 0, `gearsTimestamp` DATETIME NULL, `thumbnail` MEDIUMBLOB NULL, `available` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`), KEY `ix_next_channel` (`channelID`));
CREATE TABLE `lower3rd` (
  `ID` INT NOT NULL AUTO_INCREMENT, `channelID` INT NULL, `scene` VARCHAR(255) NOT NULL, `tagCount` INT NOT NULL DEFAULT 0,
  `nextTags` TINYINT(1) NOT NULL DEFAULT 0, `gearsTimestamp` DATETIME NULL, `thumbnail` MEDIUMBLOB NULL, `available` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`), KEY `ix_lower3rd_channel` (`channelID`));
CREATE TABLE `snipe` (
  `ID` INT NOT NULL AUTO_INCREMENT, `scene` VARCHAR(255) NOT NULL, `tagCount` INT NOT NULL DEFAULT 0, `nextTags` TINYINT(1) NOT NULL DEFAULT 0,
  `gearsTimestamp` DATETIME NULL, `thumbnail` MEDIUMBLOB NULL, `available` TINYINT(1) NOT NULL DEFAULT 1,
  PRIMARY KEY (`ID`));

CREATE TABLE `tag_group` (
  `ID` INT NOT NULL AUTO_INCREMENT, `name` VARCHAR(100) NOT NULL, `module` VARCHAR(50) NULL, `topic` VARCHAR(100) NULL,
  `lastModified` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP, `hubID` INT NULL, `code` VARCHAR(100) NULL,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_tag_group_name` (`name`), UNIQUE KEY `ux_tag_group_code` (`code`));
CREATE TABLE `tag_group_key` (
  `ID` INT NOT NULL AUTO_INCREMENT, `groupID` INT NOT NULL, `name` VARCHAR(100) NOT NULL, `displayName` VARCHAR(100) NULL,
  `type` VARCHAR(20) NOT NULL DEFAULT 'text', PRIMARY KEY (`ID`), KEY `ix_tgk_group` (`groupID`));
CREATE TABLE `logo_media` (
  `ID` INT UNSIGNED NOT NULL AUTO_INCREMENT, `tagName` VARCHAR(100) NOT NULL, `fileName` VARCHAR(255) NOT NULL, `relativePath` VARCHAR(1024) NULL, `thumbnail` MEDIUMBLOB NULL,
  PRIMARY KEY (`ID`), KEY `ix_logo_tag` (`tagName`));
CREATE TABLE `bug_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `resourceID` INT NOT NULL, `tagID` INT NULL, `key` VARCHAR(100) NOT NULL, `value` TEXT NULL,
  `type` VARCHAR(20) NOT NULL, `datafeedChar` VARCHAR(10) NULL,
  `lastModified` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP, `order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), KEY `ix_owner` (`resourceID`), KEY `ix_tag` (`tagID`));
CREATE TABLE `bumper_tag`   LIKE `bug_tag`;
CREATE TABLE `next_tag`     LIKE `bug_tag`;
CREATE TABLE `lower3rd_tag` LIKE `bug_tag`;
CREATE TABLE `snipe_tag`    LIKE `bug_tag`;
CREATE TABLE `program_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `programID` INT NOT NULL, `tagID` INT NULL, `key` VARCHAR(100) NOT NULL, `value` TEXT NULL,
  `type` VARCHAR(20) NOT NULL, `datafeedChar` VARCHAR(10) NULL,
  `lastModified` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP, `order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), KEY `ix_owner` (`programID`), KEY `ix_tag` (`tagID`));
CREATE TABLE `entity_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `entityID` INT NOT NULL, `tagID` INT NULL, `key` VARCHAR(100) NOT NULL, `value` TEXT NULL,
  `type` VARCHAR(20) NOT NULL, `datafeedChar` VARCHAR(10) NULL,
  `lastModified` TIMESTAMP NOT NULL DEFAULT CURRENT_TIMESTAMP ON UPDATE CURRENT_TIMESTAMP, `order` INT NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), KEY `ix_owner` (`entityID`), KEY `ix_tag` (`tagID`));

CREATE TABLE `master_schedule_resource_types` (
  `ID` INT NOT NULL, `name` VARCHAR(50) NOT NULL, `resourceType` VARCHAR(50) NOT NULL, `resourceCSS` VARCHAR(100) NOT NULL DEFAULT '',
  `resourceBackColor` VARCHAR(20) NOT NULL DEFAULT '', `resourceForeColor` VARCHAR(20) NOT NULL DEFAULT '',
  `resourceBorderColor` VARCHAR(20) NOT NULL DEFAULT '', `resourceDisplayOrder` INT NOT NULL DEFAULT 0,
  `displaysEndTime` TINYINT(1) NOT NULL DEFAULT 0, PRIMARY KEY (`ID`));
CREATE TABLE `master_schedule` (
  `id` INT NOT NULL AUTO_INCREMENT, `resourceTitle` VARCHAR(255) NULL, `resourceID` INT NOT NULL, `resourceTypeID` INT NOT NULL,
  `resourceChannel` INT NOT NULL, `startTime` DATETIME NOT NULL, `endTime` DATETIME NULL, `recurrenceRule` TEXT NULL,
  `recurrenceParentID` INT NULL, `userModified` INT NULL, `isLive` TINYINT(1) NOT NULL DEFAULT 0, `tagTime` TIME NULL,
  `countdownTo` DATETIME NULL, `rating` VARCHAR(20) NULL, `clientID` INT NULL,
  PRIMARY KEY (`id`), KEY `ix_ms_channel` (`resourceChannel`), KEY `ix_ms_type` (`resourceTypeID`));
CREATE TABLE `master_schedule_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `scheduleID` INT NOT NULL, `tagID` INT NOT NULL, `value` TEXT NULL,
  PRIMARY KEY (`ID`), KEY `ix_mst_schedule` (`scheduleID`));
CREATE TABLE `master_collision` (
  `id` INT NOT NULL AUTO_INCREMENT, `msid1` INT NOT NULL, `msid2` INT NOT NULL, `channelId` INT NOT NULL,
  `allowed` TINYINT(1) NOT NULL DEFAULT 0, `startTime` DATETIME NULL, PRIMARY KEY (`id`),
  KEY `ix_mc_channel` (`channelId`), KEY `ix_mc_msid1` (`msid1`), KEY `ix_mc_msid2` (`msid2`));
CREATE TABLE `bug_schedule` (
  `ID` INT NOT NULL AUTO_INCREMENT, `start` DATETIME NOT NULL, `end` DATETIME NULL, `msid` INT NOT NULL, `tagTime` TIME NULL,
  `clientID` INT NULL, `bugID` INT NOT NULL, `countdownTo` DATETIME NULL, PRIMARY KEY (`ID`), KEY `ix_msid` (`msid`));
CREATE TABLE `lower3rd_schedule` (
  `ID` INT NOT NULL AUTO_INCREMENT, `start` DATETIME NOT NULL, `end` DATETIME NULL, `msid` INT NOT NULL, `tagTime` TIME NULL,
  `clientID` INT NULL, `lower3rdID` INT NOT NULL, `endOfSegment` TINYINT(1) NOT NULL DEFAULT 0, PRIMARY KEY (`ID`), KEY `ix_msid` (`msid`));
CREATE TABLE `next_schedule` (
  `ID` INT NOT NULL AUTO_INCREMENT, `start` DATETIME NOT NULL, `end` DATETIME NULL, `msid` INT NOT NULL, `tagTime` TIME NULL,
  `clientID` INT NULL, `nextID` INT NOT NULL, PRIMARY KEY (`ID`), KEY `ix_msid` (`msid`));
CREATE TABLE `bumper_schedule` (
  `ID` INT NOT NULL AUTO_INCREMENT, `start` DATETIME NOT NULL, `end` DATETIME NULL, `msid` INT NOT NULL, `tagTime` TIME NULL,
  `clientID` INT NULL, `bumperID` INT NOT NULL, PRIMARY KEY (`ID`), KEY `ix_msid` (`msid`));
CREATE TABLE `bug_schedule_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `scheduleID` INT NOT NULL, `tagID` INT NULL, `key` VARCHAR(100) NULL, `value` TEXT NULL,
  `type` VARCHAR(20) NULL, PRIMARY KEY (`ID`), KEY `ix_schedule` (`scheduleID`));
CREATE TABLE `lower3rd_schedule_tag` LIKE `bug_schedule_tag`;
CREATE TABLE `next_schedule_tag`     LIKE `bug_schedule_tag`;
CREATE TABLE `bumper_schedule_tag`   LIKE `bug_schedule_tag`;
CREATE TABLE `program_schedule` (
  `ID` INT NOT NULL AUTO_INCREMENT, `start` DATETIME NOT NULL, `end` DATETIME NULL, `programID` INT NOT NULL, `channelID` INT NOT NULL,
  `msid` INT NOT NULL, `isLive` TINYINT(1) NOT NULL DEFAULT 0, `rating` VARCHAR(20) NULL,
  PRIMARY KEY (`ID`), KEY `ix_ps_channel_start` (`channelID`,`start`), KEY `ix_ps_msid` (`msid`));

CREATE TABLE `snipe_named` (
  `ID` INT NOT NULL AUTO_INCREMENT, `name` VARCHAR(255) NOT NULL, `description` TEXT NULL, `clientID` INT NULL, `snipeID` INT NOT NULL,
  `tagTime` TIME NULL, `start` DATETIME NULL, `expiry` DATETIME NULL, `allChannels` TINYINT(1) NOT NULL DEFAULT 0,
  PRIMARY KEY (`ID`), UNIQUE KEY `ux_snipe_named_name` (`name`));
CREATE TABLE `snipe_named_tag` (
  `ID` INT NOT NULL AUTO_INCREMENT, `namedID` INT NOT NULL, `tagID` INT NULL, `key` VARCHAR(100) NOT NULL, `value` TEXT NULL,
  `type` VARCHAR(20) NOT NULL, PRIMARY KEY (`ID`), KEY `ix_snt_named` (`namedID`));
CREATE TABLE `snipe_named_channel` (
  `snipeNamedID` INT NOT NULL, `channelID` INT NOT NULL, PRIMARY KEY (`snipeNamedID`,`channelID`));

CREATE TABLE `reports_asrun` (
  `id` INT NOT NULL AUTO_INCREMENT, `ar_start` DATETIME NOT NULL, `ar_end` DATETIME NULL, `ar_promoname` VARCHAR(255) NULL,
  `ar_clientID` INT NOT NULL DEFAULT 0, `ar_channelID` INT NOT NULL DEFAULT 0, `ar_programID` INT NOT NULL DEFAULT 0,
  `reconkey` VARCHAR(100) NULL, `status` VARCHAR(50) NULL, PRIMARY KEY (`id`), KEY `ix_ar_start` (`ar_start`));

-- Starting rows: one security group with every right, the administrator (password in README.md), the schedule resource types (ID = TalmeviaType), and the versions of UpdateList as applied.
INSERT INTO `sr_users_groups` (`grp_groupname`,`grp_enabled`,`grp_description`,`display_order`) VALUES ('ADMIN',1,'Administrators',1);
INSERT INTO `sr_security_tokens` (`tok_name`,`tok_description`,`display_order`) VALUES
 ('ALLUSR','All users',1),('UNIQUSR','Unique user',2),('PROMOS','Manage promos',3),('REPRTS','Reports',4),('INFVEW','Content viewer',5),
 ('INFADM','Content administrator',6),('PRODUC','Production control',7),('PLAYER','Player scheduler',8),('SYSADM','System administrator',9),
 ('ELECT','Set elected',10),('INFCTRL','Extended control',11),('INSGHT','Edit insight',12),('PLAYLST','Edit playlists',13),
 ('INFEDIT','Content editor',14),('OUTADM','Channel (output) administrator',15);
INSERT INTO `sr_users_security_tokens` (`tok_name`,`tok_group`,`tok_enabled`) SELECT `tok_name`,'ADMIN',1 FROM `sr_security_tokens`;
INSERT INTO `sr_users` (`usr_username`,`usr_password`,`usr_firstname`,`usr_lastname`,`usr_groupname`,`usr_added`,`usr_enabled`,`usr_deleted`,`usr_hub`)
 VALUES ('admin', 'V01;10000;lCkf6ev2CrOnajUO1IOt2g==;PLzKdfyRJmK17m/0xaturvRjeKs=', 'System', 'Administrator', 'ADMIN', NOW(), 1, 0, NULL);
INSERT INTO `master_schedule_resource_types`
 (`ID`,`name`,`resourceType`,`resourceCSS`,`resourceBackColor`,`resourceForeColor`,`resourceBorderColor`,`resourceDisplayOrder`,`displaysEndTime`) VALUES
 (1,'Bug','Bug','bug','','','',1,0),(2,'Timed Snipe','TimedSnipe','timedsnipe','','','',5,1),(3,'Next Up','NextUp','nextup','','','',3,0),
 (4,'Program','Program','program','','','',0,1),
 (7,'Bumper','Bumper','bumper','','','',4,0),(8,'Snipe','Snipe','snipe','','','',6,0),(9,'Shared Snipe','Snipe','sharedsnipe','','','',7,0);
INSERT INTO `smc_versions` (`version`,`updated`,`status`) VALUES
 ('6.2.2.6',NOW(),'SUCCESS'),('6.3.3.2',NOW(),'SUCCESS'),('6.3.4.5',NOW(),'SUCCESS'),('6.3.5.4',NOW(),'SUCCESS'),('6.4.3.5',NOW(),'SUCCESS'),
 ('6.4.3.6',NOW(),'SUCCESS'),('6.4.4.6',NOW(),'SUCCESS'),('6.4.5.3',NOW(),'SUCCESS'),('6.5.5.3',NOW(),'SUCCESS'),('6.6.3.3',NOW(),'SUCCESS'),
 ('6.6.3.5',NOW(),'SUCCESS'),('6.6.4.2',NOW(),'SUCCESS'),('6.7.1.2',NOW(),'SUCCESS'),('6.7.1.6',NOW(),'SUCCESS'),('6.7.2.3',NOW(),'SUCCESS'),
 ('6.7.2.6',NOW(),'SUCCESS'),('6.7.3.3',NOW(),'SUCCESS'),('6.7.3.4',NOW(),'SUCCESS'),('6.7.5.3',NOW(),'SUCCESS'),('6.8.4.5',NOW(),'SUCCESS'),
 ('6.8.5.1',NOW(),'SUCCESS'),('6.10.2.1',NOW(),'SUCCESS'),('6.10.2.2',NOW(),'SUCCESS'),('6.10.2.3',NOW(),'SUCCESS'),('6.10.2.4',NOW(),'SUCCESS'),
 ('6.10.2.5',NOW(),'SUCCESS'),('6.10.2.6',NOW(),'SUCCESS'),('6.10.4.6',NOW(),'SUCCESS'),('6.12.3.5',NOW(),'SUCCESS'),('6.12.4.1',NOW(),'SUCCESS'),
 ('7.5.1.1',NOW(),'SUCCESS'),('7.5.4.2',NOW(),'SUCCESS'),('7.8.4.2',NOW(),'SUCCESS'),('7.9.4.2',NOW(),'SUCCESS'),('7.11.1.2',NOW(),'SUCCESS'),
 ('7.11.4.2',NOW(),'SUCCESS'),('8.2.2.2',NOW(),'SUCCESS'),('8.8.4.3',NOW(),'SUCCESS'),('8.8.5.1',NOW(),'SUCCESS'),('8.9.4.3',NOW(),'SUCCESS'),
 ('8.11.4.3',NOW(),'SUCCESS'),('9.2.4.3',NOW(),'SUCCESS'),('9.2.5.2',NOW(),'SUCCESS'),('9.3.2.2',NOW(),'SUCCESS'),('9.3.5.2',NOW(),'SUCCESS'),
 ('9.4.1.4',NOW(),'SUCCESS'),('9.8.1.0',NOW(),'SUCCESS'),('9.8.1.1',NOW(),'SUCCESS'),('9.8.1.2',NOW(),'SUCCESS'),('9.8.1.3',NOW(),'SUCCESS'),
 ('9.8.1.4',NOW(),'SUCCESS'),('9.11.2.3',NOW(),'SUCCESS');
